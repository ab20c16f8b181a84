using System;
using System.IO;
using System.Linq;

namespace SqlSvnConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            StartProcess();
            // Keeps the console open until Enter is pressed, so the progress line or error text
            // stays visible.
            Console.ReadLine();
        }

        /// <summary>
        /// Rewrites the current console line by starting with a carriage return. Only the last
        /// index, totalElementCount - 1, adds "100% complete" and ends the line. An index outside
        /// 0..totalElementCount - 1 throws, and StartProcess's catch turns that into its error
        /// message.
        /// </summary>
        static void ShowPercentProgress(string message, int currElementIndex, int totalElementCount)
        {
            if (currElementIndex < 0 || currElementIndex >= totalElementCount)
                throw new InvalidOperationException("currElement out of range");

            Console.Write("\r" + message);
            if (currElementIndex == totalElementCount - 1)
            {
                Console.Write("\r{0}{1}% complete", message, 100);
                Console.WriteLine(Environment.NewLine);

            }
        }
        /// <summary>
        /// Prints the given percentage in place; a value of exactly 100 also moves output to a
        /// fresh line.
        /// </summary>
        static void ShowPercentProgress(string message, double percent)
        {
            Console.Write("\r{0}{1}% complete", message, percent);
            if (percent == 100)
            {
                Console.WriteLine(Environment.NewLine);
            }

        }

        public static void StartProcess() {
            try
            {
                FileInfo objectFile;
                string schemaTxt = "";
                string[] schemaList ;
                string currentDir = Environment.CurrentDirectory;
                string GDBPath = Path.Combine(currentDir, "GDB.sql");
                FileInfo GDBFile = new FileInfo(GDBPath) ;
                FileInfo schema = new FileInfo(Path.Combine(currentDir, "schema.txt"));
                // Both input files must exist in the working directory; otherwise nothing is
                // written and no message is shown.
                if (!schema.Exists || !GDBFile.Exists)
                    return;

                using (StreamReader schemaSR = schema.OpenText())
                {
                    schemaTxt = schemaSR.ReadToEnd();
                }
                // schema.txt holds comma-separated schema names, and TrimEntries drops the
                // whitespace around each, so "dbo, sales" yields "dbo" and "sales".
                schemaList = schemaTxt.Split(new string[] { "," }, StringSplitOptions.TrimEntries);
                objectFile = null;
                StreamReader GDBSR = GDBFile.OpenText();
                string GDBFileTxt = GDBSR.ReadToEnd();
                GDBSR.Close();
                GDBSR.Dispose();
                // Splitting removes the marker itself, so each chunk begins with the rest of its
                // header line.
                string[] GDBFileTxtList = GDBFileTxt.Split(new string[] { "/****** Object:" }, StringSplitOptions.None);
                int iteration = 0;
                foreach (var schemaName in schemaList)
                {
                    for (int contentIndex = 0; contentIndex < GDBFileTxtList.Length; contentIndex++)
                    {
                        // Only the chunk's first line, its header, is searched for the schema name
                        // followed by a dot, so mentions in the body don't count.
                        if (GDBFileTxtList[contentIndex].Split('\n')[0].IndexOf(schemaName+".")>-1)
                        {
                            string fileName = "";
                            // The marker is put back so that the header cut below starts at the
                            // chunk's beginning.
                            GDBFileTxtList[contentIndex] = "/****** Object:" + GDBFileTxtList[contentIndex];
                            string toBeRemove = GDBFileTxtList[contentIndex].Substring(0, GDBFileTxtList[contentIndex].IndexOf("******/") + 7);
                            GDBFileTxtList[contentIndex] = GDBFileTxtList[contentIndex].Replace(toBeRemove,"");
                            string tempContent = GDBFileTxtList[contentIndex];
                            if (tempContent.Contains("CREATE PROCEDURE"))
                            {
                                string[] contentSplit = tempContent.Split(new string[] { "CREATE PROCEDURE" }, StringSplitOptions.None);
                                // Example: " dbo.[GetUser] AS ..." loses "dbo.[", is cut at the
                                // first "]" and trimmed, giving "GetUser.sql" under
                                // StoreProcedures/dbo.
                                fileName = contentSplit[1].Replace(schemaName + ".[", "");
                                fileName = fileName.Substring(0, fileName.IndexOf("]")).Trim() + ".sql";
                                objectFile = new FileInfo(Path.Combine(currentDir, "StoreProcedures", schemaName, fileName));
                            }
                            else if (tempContent.Contains("CREATE TABLE"))
                            {
                                // The other kinds split on the full "CREATE <kind> schema.["
                                // prefix, so the name starts right after the bracket. If that
                                // exact prefix is absent, the split yields one element and
                                // indexing [1] throws.
                                string[] contentSplit = tempContent.Split(new string[] { "CREATE TABLE " + schemaName + ".[" }, StringSplitOptions.None);
                                fileName = contentSplit[1];
                                fileName = fileName.Substring(0, fileName.IndexOf("]")).Trim() + ".sql";
                                objectFile = new FileInfo(Path.Combine(currentDir, "Tables", schemaName, fileName));
                            }
                            else if (tempContent.Contains("CREATE FUNCTION"))
                            {
                                string[] contentSplit = tempContent.Split(new string[] { "CREATE FUNCTION " + schemaName + ".[" }, StringSplitOptions.None);
                                fileName = contentSplit[1];
                                fileName = fileName.Substring(0, fileName.IndexOf("]")).Trim() + ".sql";
                                objectFile = new FileInfo(Path.Combine(currentDir, "Functions", schemaName, fileName));
                            }
                            else if (tempContent.Contains("CREATE VIEW"))
                            {
                                string[] contentSplit = tempContent.Split(new string[] { "CREATE VIEW " + schemaName + ".[" }, StringSplitOptions.None);
                                fileName = contentSplit[1];
                                fileName = fileName.Substring(0, fileName.IndexOf("]")).Trim() + ".sql";
                                objectFile = new FileInfo(Path.Combine(currentDir, "Views", schemaName, fileName));
                            }
                            // fileName stays empty when no CREATE kind matched, so such chunks are
                            // skipped. In that case objectFile still refers to the previous object
                            // but is not used.
                            if (fileName.Trim().Length > 0) {
                                if (!objectFile.Directory.Exists)
                                {
                                    objectFile.Directory.Create();
                                }

                                if (objectFile.Exists)
                                {
                                    objectFile.Delete();
                                }
                                var tmpSw = objectFile.CreateText();
                                tmpSw.Write(tempContent);
                                tmpSw.Close();
                                tmpSw.Dispose();
                                // The total passed is chunk count times schema count minus one,
                                // and iteration counts only matching chunks. The 100% branch
                                // therefore fires only when iteration reaches that total minus
                                // one.
                                ShowPercentProgress("Processing...", iteration, GDBFileTxtList.Length * schemaList.Length - 1); 
                            }
                            iteration++;
                        }

                    }
                }
                // Printed once both loops finish, whatever value the counter reached.
                Console.Write("\r{0}", "100% completed"); 

            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error while trying process database script."+ex.Message);
            }

            
        }
    }
}
