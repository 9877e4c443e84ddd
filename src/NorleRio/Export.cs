using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography.X509Certificates;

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
            // Only the generated name is used; GetTempFileName also leaves an empty file in the
            // temp folder.
            var _tempFile = Path.GetTempFileName();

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
                            // Each cell is written through its ToString form, with no quoting or
                            // escaping.
                            value += row[i];
                        }
                        writer.WriteLine(value);
                    }
                }
            }
            catch { }
            // Returns only the file name, not the folder, and returns it even when writing threw.
            return outputFile;
        }



    }
}
