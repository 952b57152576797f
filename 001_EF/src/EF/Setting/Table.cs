/*
 * Splits text into rows at line breaks and each row into cells at a chosen separator character,
 * storing each row as a string array in lines. GetCell reads one cell by zero-based row and
 * column. If either index falls outside the data, it logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace EF.Setting {
    public class Table : ClassExtension,IDisposable{

        public List<string[]> lines = new List<string[]>();

        /// <summary>
        /// 分割符
        /// </summary>
        private char separator;

        public Table(string content, char separator) {
            this.separator = separator;

            using (var oReader = new System.IO.StringReader(content)) {
                Parse(oReader);
            }
        }

        public void Parse(System.IO.StringReader oReader) {
            while (true) {
                string line = oReader.ReadLine();
                // ReadLine returns null only at the end of the text, so empty lines still come
                // through and are stored as a single empty cell.
                if (line == null) break;

                var datas = line.Split(separator);
                lines.Add(datas);
            }
        }

        /// <summary>
        /// 根据行row和列col的索引(从0开始)来获取指定的单元格数据content
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        public object GetCell(int lineIndex, int cellIndex) {
            if (!(0 <= lineIndex && lineIndex < lines.Count)) {
                Error(string.Format("Table.GetCell() lineIndex:{0} out of range ",lineIndex));
                return null;
            }
            var line = lines[lineIndex];

            // Rows can differ in length, so the column is checked against this row's own cell
            // count.
            if (!(0 <= cellIndex && cellIndex < line.Length)) {
                Error(string.Format("Table.GetCell() cellIndex:{0} out of range ",cellIndex));
                return null;
            }
            string cell = line[cellIndex];
            return cell;
        }

        public void Dispose() {
            lines.Clear();
        }
    }
}
