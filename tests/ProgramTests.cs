/*
 * Runs the built program as a child process with different argument sets and checks its exit code,
 * the response file it writes and its log. Valid builds the twelve arguments, Run starts the
 * process in a new temporary directory and reads back both files, and Reply also requires exit
 * code 0 and parses the response as XML. The rejection tests expect exit code 255 and a plain text
 * message instead of XML.
 */
using System.Diagnostics;
using System.Xml;
using Xunit;

namespace innoEFT.Tests
{
    // Each test starts innoEFT as the billing software does: its own process, twelve arguments,
    // a fresh working directory. On Linux the Windows paths in Program.cs become file names there.
    public class ProgramTests
    {
        /// <summary>
        /// Ends with a backslash so the response file name can be appended to it directly.
        /// </summary>
        const string Folder = @"C:\Users\Public\Syrira uniPAY NEXT\";

        /// <summary>
        /// Tests overwrite single positions of this array: index 1 is the type, 7 the invoice and
        /// 11 ref4, so putting "1234.50" at index 3 replaces the amount "1000".
        /// </summary>
        static string[] Valid(string type = "0", string invoice = "INV42", string ref4 = "R4") =>
            new[] { "1", type, "SALE", "1000", "0", "950", "INR", invoice, "7", "Ravi", "123456", ref4 };

        // The stand-in is found through LD_LIBRARY_PATH, which the README's test command sets;
        // withLibrary: false takes it away from the program.
        static (int ExitCode, string Response, string Log) Run(string[] args, bool withLibrary = true)
        {
            // A new directory for each run keeps one test's log and response from being read by
            // another test.
            string dir = Directory.CreateTempSubdirectory("innoEFT").FullName;
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
            // ArgumentList passes each value as one argument, so values with quotes, such as
            // SA"LE, arrive unchanged.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "innoEFT.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            if (!withLibrary)
                start.Environment.Remove("LD_LIBRARY_PATH");
            using Process process = Process.Start(start)!;
            // Waiting for the process to exit first means both files have been written before they
            // are read.
            process.WaitForExit();
            // Single throws unless exactly one log file matches, and each ? in the pattern matches
            // exactly one character.
            string log = File.ReadAllText(Directory.GetFiles(dir, "*inno_logfileEXE??.txt").Single());
            return (process.ExitCode, File.ReadAllText(Path.Combine(dir, Folder + "uniPAY_response.xml")), log);
        }

        static (XmlDocument Doc, string Log) Reply(string[] args)
        {
            var (exitCode, response, log) = Run(args);
            Assert.Equal(0, exitCode);
            var doc = new XmlDocument();
            doc.LoadXml(response);
            return (doc, log);
        }

        [Fact]
        public void RejectsAnythingButTwelveArguments()
        {
            // The range [..11] keeps only the first eleven arguments.
            var (exitCode, response, _) = Run(Valid()[..11]);
            Assert.Equal(255, exitCode);
            Assert.Equal("INVALID PARAMETERS: NOT EQUALS 12", response);
        }

        [Theory]
        [InlineData(0, "x", "INVALID PARAMETERS: INVALID MODE/TYPE")]
        [InlineData(3, "1234.50", "INVALID PARAMETERS: INVALID AMOUNT/INVOICE")]
        [InlineData(5, "123456789", "INVALID PARAMETERS: INVALID AMOUNT/INVOICE")]
        [InlineData(10, "1234567", "INVALID PARAMETERS: INVALID AMOUNT/INVOICE")]
        public void RejectsBadArgument(int index, string value, string expected)
        {
            string[] args = Valid();
            args[index] = value;
            var (exitCode, response, _) = Run(args);
            Assert.Equal(255, exitCode);
            Assert.Equal(expected, response);
        }

        [Fact]
        public void TransactionSavesTheTerminalReply()
        {
            var (doc, log) = Reply(Valid());
            Assert.Equal("SALE", doc.SelectSingleNode("//TransactionMode")!.InnerText);
            Assert.Equal("950", doc.SelectSingleNode("//Amount")!.InnerText);
            Assert.Equal("123456", doc.SelectSingleNode("//POSReferenceNumber")!.InnerText);
            Assert.DoesNotContain("corrupted", log);
            Assert.EndsWith(":Main():uniPAY_response.xml file created", log.TrimEnd());
        }

        [Theory]
        [InlineData("1", "R4")]
        [InlineData("2", "R4")]
        [InlineData("3", "INV42")]
        public void TransactionTimeCarriesRef4OnlyForTypesOneAndTwo(string type, string expected)
        {
            Assert.Equal(expected, Reply(Valid(type)).Doc.SelectSingleNode("//TransactionTime")!.InnerText);
        }

        [Fact]
        public void FreeTextIsEscaped()
        {
            // In the response, the < and & in this value would make LoadXml throw if the program
            // wrote them without escaping.
            string[] args = Valid(invoice: "A<B&C");
            args[2] = "SA\"LE";
            XmlDocument doc = Reply(args).Doc;
            Assert.Equal("A<B&C", doc.SelectSingleNode("//TransactionTime")!.InnerText);
            Assert.Equal("SA\"LE", doc.SelectSingleNode("//TransactionMode")!.InnerText);
        }

        [Fact]
        public void MissingTerminalLibraryLeavesTheException()
        {
            // Removing LD_LIBRARY_PATH changes only the child's copy of the environment, not the
            // environment of the test process.
            var (exitCode, response, _) = Run(Valid(), withLibrary: false);
            Assert.Equal(255, exitCode);
            Assert.Equal("EXCEPTION! PLS CHECK LOG FILE", response);
        }
    }
}
