/*
 * These tests run the built SqlSvnConsole.dll as a child process inside a fresh temp folder
 * holding GDB.sql and, optionally, schema.txt. They then check its console output and the files it
 * leaves behind. Script chains five object headers, each followed by a body that starts with a
 * newline and ends with GO. The listed schemas decide which of those bodies must come out as
 * separate files under a type folder and a schema folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SqlSvnConsole.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Each body is exactly the text expected in the written file: everything after the header
        /// line, leading newline included.
        /// </summary>
        const string Table = "\nCREATE TABLE [dbo].[Customers](\n\t[Id] [int] NOT NULL\n) ON [PRIMARY]\nGO\n";
        const string Procedure = "\nCREATE PROCEDURE [Sales].[GetOrders]\n\t@Id int\nAS\nSELECT @Id\nGO\n";
        const string Function = "\nCREATE FUNCTION [dbo].[Twice](@X int)\nRETURNS int\nAS\nBEGIN\n\tRETURN @X * 2\nEND\nGO\n";
        const string View = "\nCREATE VIEW [Sales].[BigOrders]\nAS\nSELECT Id FROM [dbo].[Customers]\nGO\n";
        /// <summary>
        /// Its schema [hr] is never listed in schema.txt, so this procedure must not be written.
        /// </summary>
        const string Other = "\nCREATE PROCEDURE [hr].[Staff]\nAS\nSELECT Id FROM [dbo].[Customers]\nGO\n";

        static string Header(string type, string name)
        {
            return "/****** Object:  " + type + " " + name + "    Script Date: 12/11/2026 3:50:00 AM ******/";
        }

        static readonly string Script =
            "USE [GDB]\nGO\n" +
            Header("Table", "[dbo].[Customers]") + Table +
            Header("StoredProcedure", "[Sales].[GetOrders]") + Procedure +
            Header("UserDefinedFunction", "[dbo].[Twice]") + Function +
            Header("View", "[Sales].[BigOrders]") + View +
            Header("StoredProcedure", "[hr].[Staff]") + Other;

        /// <summary>
        /// A null schemas value leaves schema.txt out, which WritesNothingWithoutSchemaTxt relies
        /// on.
        /// </summary>
        static string NewFolder(string script, string schemas)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "GDB.sql"), script);
            if (schemas != null)
                File.WriteAllText(Path.Combine(folder, "schema.txt"), schemas);
            return folder;
        }

        static string Run(string folder)
        {
            // The working directory is the temp folder, so the program finds GDB.sql and
            // schema.txt there and writes its folders there too.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "SqlSvnConsole.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // Closing input makes any console read in the program get end of input instead of
                // blocking the test.
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // child while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void WritesEachObjectOfTheListedSchemasWithoutItsHeader()
        {
            string folder = NewFolder(Script, "[dbo], [Sales]\n");

            string output = Run(folder);

            Assert.Contains("Processing...", output);
            Assert.Contains("100% completed", output);
            Assert.Equal(Table, File.ReadAllText(Path.Combine(folder, "Tables", "[dbo]", "Customers.sql")));
            Assert.Equal(Procedure, File.ReadAllText(Path.Combine(folder, "StoreProcedures", "[Sales]", "GetOrders.sql")));
            Assert.Equal(Function, File.ReadAllText(Path.Combine(folder, "Functions", "[dbo]", "Twice.sql")));
            Assert.Equal(View, File.ReadAllText(Path.Combine(folder, "Views", "[Sales]", "BigOrders.sql")));
            // The count is 6: GDB.sql, schema.txt and the four objects; the [hr] procedure adds no
            // file.
            Assert.Equal(6, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void ReplacesTheFileOfAnEarlierRun()
        {
            string folder = NewFolder(Script, "[dbo]");
            string earlier = Path.Combine(folder, "Tables", "[dbo]", "Customers.sql");
            Directory.CreateDirectory(Path.GetDirectoryName(earlier));
            // The earlier text is longer than Table, so the equality check below fails if the new
            // file is not truncated.
            File.WriteAllText(earlier, "an earlier and much longer version of the Customers table" + Table + Table);

            Run(folder);

            Assert.Equal(Table, File.ReadAllText(earlier));
        }

        [Fact]
        public void WritesNothingWithoutSchemaTxt()
        {
            string folder = NewFolder(Script, null);

            Run(folder);

            // The one entry left is GDB.sql itself.
            Assert.Single(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void ReportsAScriptItCannotSplit()
        {
            // The body names the table without brackets, unlike its header, and the program must
            // report this instead of splitting it.
            string folder = NewFolder(Header("Table", "[dbo].[T]") + "\nCREATE TABLE dbo.T (Id int)\nGO\n", "[dbo]");

            string output = Run(folder);

            Assert.Contains("Unexpected error while trying process database script.", output);
            // This overload checks that GDB.sql occurs exactly once among all files.
            Assert.Single(Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories), Path.Combine(folder, "GDB.sql"));
        }
    }
}
