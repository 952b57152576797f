/*
 * Singleton with no members of its own beyond Singleton<ThreadProxy>.
 */
using EF.Templete;
using UnityEngine;

public class ThreadProxy : Singleton<ThreadProxy>
{

}
