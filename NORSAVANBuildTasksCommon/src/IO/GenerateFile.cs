/*
 * Copies a text file to a new path with every occurrence of Search replaced by Replace. The whole
 * source is read into memory, and its streams are closed before the destination is touched, so
 * source and destination may be the same path.
 */
namespace NORSAVAN.BuildTasks.Common.IO
{
    using Microsoft.Build.Framework;
    using System;
    using System.IO;
    using System.Text;

    public class GenerateFile : TaskBase
    {
        private string _SourceFileName;
        private string _DestinationFileName;
        private string _Search;
        private string _Replace;

        [Required]
        public string SourceFileName
        {
            get { return _SourceFileName; }
            set { _SourceFileName = value; }
        }

        [Required]
        public string DestinationFileName
        {
            get { return _DestinationFileName; }
            set { _DestinationFileName = value; }
        }

        [Required]
        public string Search
        {
            get { return _Search; }
            set { _Search = value; }
        }

        [Required]
        public string Replace
        {
            get { return _Replace; }
            set { _Replace = value; }
        }

        protected override bool OnExecute()
        {
            StringBuilder builder = new StringBuilder();
            using (FileStream stream = File.OpenRead(SourceFileName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    builder.Append(reader.ReadToEnd());
                    reader.Close();
                }
                stream.Close();
            }

            // StringBuilder.Replace is case-sensitive and replaces all occurrences: with Search
            // "@VER@" and Replace "1.2", the text "v@VER@-@VER@" becomes "v1.2-1.2". An empty
            // Search throws ArgumentException.
            builder.Replace(Search, Replace);

            FileInfo output = new FileInfo(DestinationFileName);
            if (output.Exists)
                output.Delete();

            using (FileStream stream = output.Create())
            {
                // The writer uses its default UTF-8 encoding without a byte order mark, whatever
                // the source file's encoding was.
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(builder.ToString());
                    writer.Flush();
                    writer.Close();
                }
                stream.Close();
            }
            return true;
        }
    }
}
