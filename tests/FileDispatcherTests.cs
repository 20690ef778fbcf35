/*
 * Drives the dispatcher end to end. Each test writes an ini built from the shipped sample, a
 * one-line log and a two-field CSV into a fresh temporary folder. It then runs the executable
 * under Mono there and checks which files ended up where and what they hold. RunIn is the single
 * place that starts the program, while RunWithCsv and Run only choose the folder and the CSV name.
 * Files and Read turn the outcome into strings that Harness.Equal compares. Every run gets its own
 * folder, so no test depends on another's leftovers or on run order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>Runs bin/FileDispatcher.exe as its users do, in a folder holding the test's log, CSV and ini.</summary>
public static class FileDispatcherTests
{
    /// <summary>
    /// Fixed stamp passed as the third argument. The tests expect its first eight digits, with
    /// dashes, as the date folder and the whole stamp in filed log names. The extra copy's name
    /// uses the stamp without its underscore.
    /// </summary>
    const string Stamp = "20261224_101010";

    static string Bin
    {
        // The harness's own directory, where both the executable and the sample ini are read from.
        get { return AppDomain.CurrentDomain.BaseDirectory; }
    }

    /// <summary>The shipped sample ini with "Key=Value" changes; null means no ini at all.</summary>
    static string Ini(params string[] changes)
    {
        // Each change replaces every line that starts with its key including the '=', so
        // "PassTitle=" never matches a longer key sharing that prefix. A change whose key matches
        // no line is dropped, not appended.
        string[] lines = File.ReadAllLines(Path.Combine(Bin, "FileDispatcher.ini"));
        foreach (string change in changes)
        {
            // A change without '=' makes IndexOf return -1, so the key is empty and matches, and
            // replaces, every line.
            string key = change.Substring(0, change.IndexOf('=') + 1);
            lines = lines.Select(line => line.StartsWith(key) ? change : line).ToArray();
        }
        // ReadAllLines strips the sample's line endings, so the lines are rejoined with "\n"
        // whatever the sample used.
        return string.Join("\n", lines);
    }

    static string NewFolder()
    {
        // A GUID name keeps repeated runs apart; Path.Combine leaves no trailing separator, which
        // Files relies on when it cuts off dir.Length + 1 characters.
        string dir = Path.Combine(Path.GetTempPath(), "fd_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Makes a station folder with ptool_testlog.txt and a CSV, runs the program there, returns the folder.</summary>
    static string RunWithCsv(string ini, string csvName, params string[] args)
    {
        return RunIn(NewFolder(), ini, csvName, args);
    }

    static string RunIn(string dir, string ini, string csvName, params string[] args)
    {
        // With a null ini no file is written, which is how the program's no-ini defaults are
        // exercised.
        if (ini != null)
            File.WriteAllText(Path.Combine(dir, "FileDispatcher.ini"), ini);
        File.WriteAllText(Path.Combine(dir, "ptool_testlog.txt"), "log line");
        File.WriteAllText(Path.Combine(dir, csvName), "a,b");
        // Arguments are joined with single spaces and no quoting, so one params entry such as
        // "jalritec PASS" reaches the program as two arguments; only the executable path is
        // quoted.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "FileDispatcher.exe") + "\" " + string.Join(" ", args));
        start.WorkingDirectory = dir;
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        // Asks Mono to resolve paths case-insensitively and to accept Windows-style separators.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps a full pipe from blocking the child; the
            // stdout file is written only after the program has closed its output, so the program
            // never sees it.
            File.WriteAllText(Path.Combine(dir, "stdout"), process.StandardOutput.ReadToEnd());
            process.WaitForExit();
            // Every run, including the ones with wrong arguments, must exit with 0.
            Harness.Equal(0, process.ExitCode, "exit code");
        }
        return dir;
    }

    static string Run(string ini, params string[] args)
    {
        return RunWithCsv(ini, "results.csv", args);
    }

    /// <summary>Every file under dir except the ini and stdout, as sorted relative paths.</summary>
    static string Files(string dir)
    {
        // Expected strings use '/' as separator; ordinal order puts digit-named date folders first
        // and upper-case names before lower-case ones, so "PASS/CSV/results.csv" sorts before
        // "ptool_testlog.txt".
        return string.Join(" ", Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(dir.Length + 1))
            .Where(f => f != "FileDispatcher.ini" && f != "stdout").OrderBy(f => f, StringComparer.Ordinal));
    }

    static string Read(string dir, string file)
    {
        return File.ReadAllText(Path.Combine(dir, file));
    }

    public static void NoOrWrongArgumentsPrintTitleAndMoveNothing()
    {
        // With no arguments the program prints only its title and touches neither file.
        string dir = Run(Ini());
        Harness.Equal("FileDispatcher V0.9.1.3", Read(dir, "stdout").Trim(), "title");
        Harness.Equal("ptool_testlog.txt results.csv", Files(dir), "files");
        // Each string splits into several arguments: a first argument alone, a lower-cased first
        // argument, and a lower-cased result; none may print anything or move or empty the log.
        foreach (string args in new[] { "JalriTec", "jalritec PASS", "JalriTec pass " + Stamp })
        {
            dir = Run(Ini(), args);
            Harness.Equal("", Read(dir, "stdout"), "output for " + args);
            Harness.Equal("ptool_testlog.txt results.csv", Files(dir), "files for " + args);
            Harness.Equal("log line", Read(dir, "ptool_testlog.txt"), "log for " + args);
        }
    }

    public static void LogIsFiledUnderDateResultAndLogWithResultFirstAndReset()
    {
        // With the sample ini the log is copied into date/result/Log under result, barcode, the
        // log's base name and the stamp, joined by underscores.
        string dir = Run(Ini(), "JalriTec", "PASS", Stamp, "SN1");
        string filed = "2026-12-24/PASS/Log/PASS_SN1_ptool_testlog_" + Stamp + ".txt";
        Harness.Equal("log line", Read(dir, filed), "filed log");
        // The original log stays in place but is emptied.
        Harness.Equal("", Read(dir, "ptool_testlog.txt"), "log reset");
        // Both result trees are created although only PASS is used.
        Harness.Equal(true, Directory.Exists(Path.Combine(dir, "2026-12-24/FAIL/CSV")), "FAIL tree made too");
    }

    public static void CsvFilesAreFiledUnderDateResultAndCsv()
    {
        string dir = Run(Ini(), "JalriTec", "FAIL", Stamp, "SN1");
        // The CSV is moved, not copied: it is gone from the top level, while the emptied log
        // remains there.
        Harness.Equal("2026-12-24/FAIL/CSV/results.csv 2026-12-24/FAIL/Log/FAIL_SN1_ptool_testlog_" + Stamp + ".txt ptool_testlog.txt", Files(dir), "files");
        Harness.Equal("a,b", Read(dir, "2026-12-24/FAIL/CSV/results.csv"), "filed csv");
    }

    public static void AnotherLogFolderGetsBarcodeStampTitleCopy()
    {
        string other = NewFolder();
        // FailTitle supplies the last part of the copy's name for a FAIL result.
        Run(Ini("UseAnotherLogFilePath=T", "AnotherLogFilePath=" + other, "FailTitle=NG"), "JalriTec", "FAIL", Stamp, "SN1");
        Harness.Equal("log line", Read(other, "SN1_20261224101010_NG.txt"), "another log");
        // Without a barcode no copy is made, and an empty title falls back to PASS.
        string other2 = NewFolder();
        Run(Ini("UseAnotherLogFilePath=T", "AnotherLogFilePath=" + other2), "JalriTec", "PASS", Stamp);
        Harness.Equal("", Files(other2), "no barcode, no copy");
        // The previous run left other2 empty, so the single file listed afterwards is this run's
        // copy.
        RunWithCsv(Ini("UseAnotherLogFilePath=T", "AnotherLogFilePath=" + other2, "PassTitle=", "UseDateAndTimeInformation=F"), "results_" + Stamp + ".csv", "JalriTec", "PASS", Stamp, "SN2");
        Harness.Equal("SN2_PASS.txt", Files(other2), "default title, no date");
    }

    public static void SimpleStatusFileHoldsTheResult()
    {
        string status = NewFolder();
        // The status file holds exactly the result word, with no line break.
        Run(Ini("UseSimpleContentLogFile=T", "SimpleContentLogFilePath=" + status), "JalriTec", "FAIL", Stamp);
        Harness.Equal("FAIL", Read(status, "ptool_result.txt"), "status in its folder");
        // A missing status folder puts the file in the working directory.
        string dir = Run(Ini("UseSimpleContentLogFile=T", "SimpleContentLogFilePath=" + status + "/missing"), "JalriTec", "PASS", Stamp);
        Harness.Equal("PASS", Read(dir, "ptool_result.txt"), "status in working folder");
        // Writing the status file does not stop the usual log reset.
        Harness.Equal("", Read(dir, "ptool_testlog.txt"), "log reset");
    }

    public static void WithoutIniTheDefaultsFileTheLogBesideItself()
    {
        // Without an ini the log is copied beside itself as barcode_ptool_testlog_stamp.txt, with
        // no result prefix and no folders, and the CSV stays where it was.
        string dir = Run(null, "JalriTec", "PASS", Stamp, "SN1");
        Harness.Equal("SN1_ptool_testlog_" + Stamp + ".txt ptool_testlog.txt results.csv", Files(dir), "files");
        Harness.Equal("log line", Read(dir, "SN1_ptool_testlog_" + Stamp + ".txt"), "filed log");
        Harness.Equal("a,b", Read(dir, "results.csv"), "csv kept in place");
    }

    public static void CustomizedRootIsUsedWhenItExistsElseTheWorkingFolder()
    {
        string root = NewFolder();
        // An existing root receives the whole date/result/CSV and Log tree; with no barcode the
        // log name drops that part.
        Run(Ini("UseCustomizedPath=T", "LogCSVFilePath=" + root), "JalriTec", "PASS", Stamp);
        Harness.Equal("2026-12-24/PASS/CSV/results.csv 2026-12-24/PASS/Log/PASS_ptool_testlog_" + Stamp + ".txt", Files(root), "customized root");
        // A root that does not exist sends the tree to the working folder instead.
        string dir = Run(Ini("UseCustomizedPath=T", "LogCSVFilePath=" + root + "/missing"), "JalriTec", "PASS", Stamp);
        Harness.Equal(true, File.Exists(Path.Combine(dir, "2026-12-24/PASS/CSV/results.csv")), "fallback to working folder");
        // The sample ini's relative root is taken from the working folder, with real nested folders.
        dir = NewFolder();
        // The folder has to exist before the run, which is why RunIn is called directly instead of
        // RunWithCsv.
        Directory.CreateDirectory(Path.Combine(dir, "Dispatched"));
        RunIn(dir, Ini("UseCustomizedPath=T"), "results.csv", "JalriTec", "PASS", Stamp, "SN1");
        // Listing Dispatched itself shows that the tree was built inside it.
        Harness.Equal("2026-12-24/PASS/CSV/results.csv 2026-12-24/PASS/Log/PASS_SN1_ptool_testlog_" + Stamp + ".txt", Files(Path.Combine(dir, "Dispatched")), "relative root");
    }

    public static void TimestampComesFromTheClockWithoutThirdArgument()
    {
        // With only two arguments the program stamps with its clock; the date is read after the
        // run and must match the date the program used.
        string dir = Run(Ini(), "JalriTec", "PASS");
        string day = DateTime.Now.ToString("yyyy-MM-dd");
        string[] logs = Directory.GetFiles(Path.Combine(dir, day, "PASS", "Log"));
        Harness.Equal(1, logs.Length, "filed logs");
        string name = Path.GetFileName(logs[0]);
        // The name must be PASS_ptool_testlog_, the date without dashes, an underscore and six
        // hhmmss digits, with hours starting 0 to 2 and minutes and seconds starting 0 to 5.
        Harness.Equal(true, System.Text.RegularExpressions.Regex.IsMatch(name, "^PASS_ptool_testlog_" + day.Replace("-", "") + "_[0-2][0-9][0-5][0-9][0-5][0-9]\\.txt$"), "clock name " + name);
    }

    public static void BarcodeFirstAndPlainNamingModes()
    {
        // Header off and after-barcode on put the barcode before the result.
        string dir = Run(Ini("AddPassFailHeader=F", "AddPassFailAfterBarcode=T"), "JalriTec", "FAIL", Stamp, "SN1");
        Harness.Equal(true, File.Exists(Path.Combine(dir, "2026-12-24/FAIL/Log/SN1_FAIL_ptool_testlog_" + Stamp + ".txt")), "barcode first");
        // Plain mode without date info: no date folder, and the CSV loses its "_YYYYMMDD_hhmmss".
        dir = RunWithCsv(Ini("AddPassFailHeader=F", "UseDateAndTimeInformation=F"), "results_" + Stamp + ".csv", "JalriTec", "PASS", Stamp, "SN1");
        Harness.Equal("PASS/CSV/results.csv PASS/Log/SN1_ptool_testlog.txt ptool_testlog.txt", Files(dir), "plain");
        // A header flag that is neither T nor F takes the plain naming.
        dir = Run(Ini("AddPassFailHeader=X"), "JalriTec", "PASS", Stamp, "SN1");
        // The date folder and the stamp remain; only the result prefix goes.
        Harness.Equal("2026-12-24/PASS/CSV/results.csv 2026-12-24/PASS/Log/SN1_ptool_testlog_" + Stamp + ".txt ptool_testlog.txt", Files(dir), "no mode");
        // Plain naming with no folder flags: the log is its own target and stays as it is.
        dir = RunWithCsv(Ini("AddPassFailHeader=F", "UseDateAndTimeInformation=F", "CreatePassFailFolder=F"), "results_" + Stamp + ".csv", "JalriTec", "PASS", Stamp);
        // The CSV keeps its stamped name, and the log is neither moved nor reset.
        Harness.Equal("ptool_testlog.txt results_" + Stamp + ".csv", Files(dir), "own target");
        Harness.Equal("log line", Read(dir, "ptool_testlog.txt"), "log kept");
    }

    public static void BarcodeFolderReplacesLogCsvFoldersForTheCurrentResult()
    {
        string dir = Run(Ini("CreateLogCSVFolderInPassFailFolder=F", "CreateBarcodeFolderInPassFailFolder=T"), "JalriTec", "PASS", Stamp, "SN1");
        // Both files land in a folder named after the barcode, in place of the Log and CSV
        // folders.
        Harness.Equal("2026-12-24/PASS/SN1/PASS_SN1_ptool_testlog_" + Stamp + ".txt 2026-12-24/PASS/SN1/results.csv ptool_testlog.txt", Files(dir), "files");
        Harness.Equal(false, Directory.Exists(Path.Combine(dir, "2026-12-24/FAIL/SN1")), "no barcode folder for the other result");
    }
}
