using System;
using System.Data;
using System.IO;

namespace NorleRio
{
    /// <summary>
    /// Writes a DataTable as a comma-separated file with a generated name into a caller-chosen
    /// folder.
    /// </summary>
    public static class Export
    {
        public static string ExportCSV(DataTable data, string aPath)
        {
            // Only the generated name is used; the empty file GetTempFileName leaves in the temp
            // folder is removed.
            var _tempFile = Path.GetTempFileName();
            File.Delete(_tempFile);

            if (!aPath.EndsWith(@"\"))
                aPath = aPath + @"\";
            // A temp name such as "tmpA1B2.tmp" becomes "tmpA1B2.csv".
            var outputFile = Path.GetFileNameWithoutExtension(_tempFile) + ".csv";
            try
            {
                // Any existing file of that name is removed before writing.
                if (myFile.Exists(aPath + @"\" + outputFile))
                    myFile.Delete(aPath + @"\" + outputFile);
                using (FileStream stream = new FileStream(aPath + @"\" + outputFile, FileMode.OpenOrCreate))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    //getting the column names
                    string value = string.Empty;
                    for (int i = 0; i < data.Columns.Count; i++)
                    {
                        if (i > 0)
                            value += ",";
                        value += data.Columns[i].ColumnName;
                    }
                    writer.WriteLine(value);

                    //getting the values of the items in the datatable
                    foreach (DataRow row in data.Rows)
                    {
                        value = string.Empty;
                        for (int i = 0; i < data.Columns.Count; i++)
                        {
                            if (i > 0)
                                value += ",";
                            // Each cell is written through its ToString form; one holding a comma,
                            // quote or line break is quoted, with its quotes doubled.
                            string cell = row[i].ToString();
                            if (cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                                cell = "\"" + cell.Replace("\"", "\"\"") + "\"";
                            value += cell;
                        }
                        writer.WriteLine(value);
                    }
                }
            }
            catch { outputFile = string.Empty; }
            // Returns only the file name, not the folder, or an empty string when writing threw.
            return outputFile;
        }



    }
}
