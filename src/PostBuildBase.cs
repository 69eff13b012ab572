using System.Collections.Generic;

namespace audAssetPostBuilderCommon
{
    /// <summary>
    /// Base of a post-build step: reads the command line as options each followed by one value.
    /// -input, -output and -typefilter may come more than once; -xsl names the stylesheet.
    /// </summary>
    public abstract class PostBuildBase
    {
        public PostBuildBase(string[] args)
        {
            // Never throws: an unknown option, or one with no value after it, is passed over.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "-input": InputFiles.Add(value); break;
                    case "-output": OutputFiles.Add(value); break;
                    case "-typefilter": TypeFilters.Add(value); break;
                    case "-xsl": XSLFile = value; break;
                    default: continue;
                }
                i++;
            }
        }

        public abstract void Run();

        public List<string> InputFiles { get; } = new List<string>();
        public List<string> OutputFiles { get; } = new List<string>();
        public List<string> TypeFilters { get; } = new List<string>();
        public string XSLFile { get; private set; }
    }
}
