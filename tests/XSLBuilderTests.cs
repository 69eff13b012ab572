/*
 * Runs the built audXSLBuilder program as a separate dotnet process against XML and stylesheet
 * files written into a temporary folder, then checks its exit code, what it printed and the file
 * it wrote. xUnit builds a new instance for each test, so each test gets its own folder from the
 * field initializer, and Dispose deletes that folder with everything in it. Write creates any
 * subfolders a path needs, and Out names the output file. WriteFolder builds a shared tree of
 * good, unrelated and malformed files for the merge and filter tests.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class XSLBuilderTests : System.IDisposable
{
    private const string XslHead = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>";
    /// <summary>
    /// Turns each child of a root Objects element into an Item carrying the child's element name,
    /// so the output shows which types got through; for example,
    /// &lt;Objects&gt;&lt;A/&gt;&lt;B/&gt;&lt;/Objects&gt; gives &lt;List&gt;&lt;Item type="A"
    /// /&gt;&lt;Item type="B" /&gt;&lt;/List&gt;.
    /// </summary>
    private const string ListXsl = XslHead
        + "<xsl:template match='/Objects'><List><xsl:for-each select='*'><Item type='{name()}' /></xsl:for-each></List></xsl:template>"
        + "</xsl:stylesheet>";
    private readonly string m_dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(m_dir, true);

    private string Write(string name, string text)
    {
        string path = Path.Combine(m_dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    // Starts the built program as its users do and returns its exit code and what it printed.
    private (int, string) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "audXSLBuilder.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        using Process process = Process.Start(start);
        // Standard output is read to the end before WaitForExit, so the child process never blocks
        // on a full output pipe while the test waits for it.
        string printed = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, printed);
    }

    private string Out => Path.Combine(m_dir, "out.xml");

    [Fact]
    public void SingleFileIsTransformedAndIndented()
    {
        string input = Write("in.xml", "<Objects><A/><B/></Objects>");
        // An unknown option and an option with no value after it are passed over.
        var (code, _) = Run("-quiet", "-input", input, "-xsl", Write("list.xsl", ListXsl), "-output", Out, "-typefilter");
        Assert.Equal(0, code);
        // Line endings are normalized so that the two-space indentation check holds whatever
        // newline the platform writes.
        Assert.Equal("<List>\n  <Item type=\"A\" />\n  <Item type=\"B\" />\n</List>", File.ReadAllText(Out).Replace("\r\n", "\n"));
    }

    private string WriteFolder()
    {
        Write("objs/a.xml", "<Objects><A/><B/><C/></Objects>");
        Write("objs/sub/b.xml", "<Objects><D/></Objects>");
        Write("objs/other.xml", "<Other><A/><E/></Other>");
        // This file is left unclosed so it fails to parse. other.xml has a root other than
        // Objects, and the tests expect its E child never to reach the output.
        Write("objs/bad.xml", "<Objects><F>");
        return Path.Combine(m_dir, "objs");
    }

    [Fact]
    public void FolderIsMergedAndBadFilesPassedOver()
    {
        string folder = WriteFolder();
        var (code, printed) = Run("-input", folder, "-xsl", Write("list.xsl", ListXsl), "-output", Out);
        Assert.Equal(0, code);
        // The failing file is reported by its full path, yet the exit code stays 0, so one bad
        // file in a folder does not fail the step.
        Assert.Contains("XSLBuilder: Failed to process input file - " + Path.Combine(folder, "bad.xml"), printed);
        string output = File.ReadAllText(Out);
        Assert.Contains("<Item type=\"A\" />\n  <Item type=\"B\" />\n  <Item type=\"C\" />", output.Replace("\r\n", "\n"));
        Assert.Contains("\"D\"", output);
        Assert.DoesNotContain("\"E\"", output);
    }

    [Fact]
    public void TypeFiltersKeepOnlyTheirTypesInFilterOrder()
    {
        string folder = WriteFolder();
        var (code, printed) = Run("-input", folder, "-typefilter", "C", "-typefilter", "A", "-xsl", Write("list.xsl", ListXsl), "-output", Out);
        Assert.Equal(0, code);
        Assert.Contains("XSLBuilder: Failed to process input file - " + Path.Combine(folder, "bad.xml"), printed);
        // C comes before A because the output follows the -typefilter order, not the order of the
        // elements in a.xml. D from sub/b.xml is dropped because no filter names it.
        Assert.Equal("<List>\n  <Item type=\"C\" />\n  <Item type=\"A\" />\n</List>", File.ReadAllText(Out).Replace("\r\n", "\n"));
    }

    [Fact]
    public void NothingIsWrittenWithoutStylesheetOrInput()
    {
        // With no -xsl, or with an input path that does not exist, the program still exits with 0
        // but writes no output file.
        Assert.Equal(0, Run("-input", Write("in.xml", "<Objects/>"), "-output", Out).Item1);
        Assert.False(File.Exists(Out));
        Assert.Equal(0, Run("-input", Path.Combine(m_dir, "missing"), "-xsl", Write("list.xsl", ListXsl), "-output", Out).Item1);
        Assert.False(File.Exists(Out));
    }

    [Theory]
    [InlineData("<Objects><A>", ListXsl, "Unexpected end of file")]
    [InlineData("<Objects/>", XslHead + "<xsl:bogus/></xsl:stylesheet>", "xsl:bogus")]
    public void ErrorsArePrintedAndFailTheStep(string xml, string xsl, string message)
    {
        var (code, printed) = Run("-input", Write("in.xml", xml), "-xsl", Write("s.xsl", xsl), "-output", Out);
        // A malformed input or an invalid stylesheet gives exit code 255, and the parser's or
        // stylesheet compiler's message appears in the printed output.
        Assert.Equal(255, code);
        Assert.Contains(message, printed);
    }

    [Fact]
    public void StylesheetReadsAnotherFileWithDocument()
    {
        Write("other.xml", "<Other value='42'/>");
        string xsl = Write("s.xsl", XslHead
            + "<xsl:template match='/'><R><xsl:value-of select=\"document('other.xml')/Other/@value\"/></R></xsl:template></xsl:stylesheet>");
        var (code, _) = Run("-input", Write("in.xml", "<Objects/>"), "-xsl", xsl, "-output", Out);
        Assert.Equal(0, code);
        // in.xml, s.xsl and other.xml all sit in m_dir, so the relative name passed to document()
        // resolves there, and the value 42 is copied into R.
        Assert.Equal("<R>42</R>", File.ReadAllText(Out));
    }
}
