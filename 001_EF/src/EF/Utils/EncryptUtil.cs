using EF.Templete;

namespace EF.Utils
{
    public class EncryptUtil : Singleton<EncryptUtil>
    {
        public void Encypt(ref byte[] bytes)
        {
            // Leaves the bytes as they are: the game's own resource encoding is not written here.
        }
    }
}
