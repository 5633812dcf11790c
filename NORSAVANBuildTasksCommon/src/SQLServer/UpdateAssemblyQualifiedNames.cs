/*
 * Rewrites a SQL script so that each line mentioning PublicKeyToken carries the actual token of
 * the matching DLL in AssemblyDirectory. Lines are copied one by one into a working file next to
 * the input, named with an "n_" prefix, and the token is replaced where the assembly's real token
 * differs. Lines whose assembly cannot be read are copied unchanged and an error is logged.
 * Afterwards the input is deleted and the working file is renamed to the input's name.
 */
namespace NORSAVAN.BuildTasks.Common.SQLServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Security.Permissions;

    using Microsoft.Build.Framework;

    public class UpdateAssemblyQualifiedNames : TaskBase
    {
        // Vars
        private const string _publicKeyToken = "PublicKeyToken";

        private const string _dll = ".dll";

        private string path;

        private string newname;

        // Parameters
        [Required]
        public string SqlFileName { get; set; }

        [Required]
        public string AssemblyDirectory { get; set; }

        protected override bool OnExecute()
        {
            var f = new FileInfo(this.SqlFileName);
            if (!f.Exists)
            {
                base.Log.LogError("UpdateAssemblyQualifiedNames: The input file doesn't exists!");

                return false;
            }

            string line;
            string currentfilename = string.Empty;
            string tempfilename = this.SqlFileName;
            // Only the last path segment gets the prefix; e.g. C:\sql\setup.sql gives the working
            // file C:\sql\n_setup.sql, with newname "setup.sql" and path "C:\sql\".
            string[] tempsplit = tempfilename.Split(Path.DirectorySeparatorChar);
            tempsplit[tempsplit.Length - 1] = "n_" + tempsplit[tempsplit.Length - 1];
            for (int x = 0; x < tempsplit.Length; x++)
            {
                if (x > 0)
                {
                    currentfilename = currentfilename + Path.DirectorySeparatorChar;
                }

                if (x < tempsplit.Length - 1)
                {
                    path = path + tempsplit[x] + Path.DirectorySeparatorChar;
                }
                else
                {
                    // Only the "n_" prefix is removed, so a name that contains "n_" keeps it.
                    newname = tempsplit[x].Substring(2);
                }

                currentfilename = currentfilename + tempsplit[x];
            }

            // A working copy left over from an earlier run is removed before lines are appended.
            File.Delete(currentfilename);

            var file = new System.IO.FileInfo(this.SqlFileName);
            using (StreamReader inFile = file.OpenText())
            {
                inFile.BaseStream.Seek(0, SeekOrigin.Begin); // ReSet the Filepointer
                while (inFile.Peek() > -1)
                {
                    line = inFile.ReadLine();
                    var strArray = line.Split(',');
                    if (line.Contains(_publicKeyToken))
                    {
                        var ptStart = line.IndexOf(_publicKeyToken);
                        var ptEnd = line.IndexOf("'", ptStart);
                        var sStart = this.LeftIndexOf(line, ptStart, "'");
                        var assemblyAQ = line.Substring(sStart + 1, ptEnd - 1 - sStart);
                        var array = assemblyAQ.Split(',');
                        var publicKeyToken = array[4];
                        var pkt = publicKeyToken.Split('=');
                        // Spaces are removed from the assembly name and ".dll" is appended, giving
                        // AssemblyDirectory\MyAsm.dll in the example.
                        var assemblyPath = this.AssemblyDirectory + Path.DirectorySeparatorChar + array[1].Replace(" ", string.Empty) + _dll;
                        try
                        {
                            // GetAssemblyName reads the name from the file's metadata, whose
                            // FullName has the form "Name, Version=..., Culture=...,
                            // PublicKeyToken=...", so index 3 holds the token ("null" for an
                            // unsigned assembly).
                            var name = AssemblyName.GetAssemblyName(assemblyPath);
                            var fullname = name.FullName.Split(',');
                            var publickey = fullname[3];
                            var actualPt = publickey.Split('=');
                            if (pkt[1] != actualPt[1])
                            {
                                // string.Replace changes every occurrence of the old token on the
                                // line, not only the one inside this assembly name.
                                line = line.Replace(pkt[1], actualPt[1]);
                                base.Log.LogMessage("UpdateAssemblyQualifiedNames: Assemlby PublicKey ersetzt:" + assemblyPath + " OldPublicKey:" + pkt[1] + " NewPublicKey:" + actualPt[1]);
                            }

                            this.AppendFile(currentfilename, line);
                        }
                        catch (Exception)
                        {
                            // Any exception while reading the assembly or splitting its name ends
                            // here, and the line is still copied so the output keeps every input
                            // line.
                            this.AppendFile(currentfilename, line);
                            base.Log.LogError("UpdateAssemblyQualifiedNames: Assembly not found:" + assemblyPath);
                        }
                    }
                    else
                    {
                        this.AppendFile(currentfilename, line);
                    }
                }

                inFile.Close();
            }

            // Deleting the input and then moving the working file onto its name is what makes the
            // rewrite take effect in place.
            if (file.Exists)
            {
                file.Delete();
            }

            var f2 = new System.IO.FileInfo(currentfilename);
            if (f2.Exists)
            {
                System.IO.File.Move(currentfilename, f2.DirectoryName + Path.DirectorySeparatorChar + this.newname);
            }

            return true;
        }

        /// <summary>
        /// Walks backwards from start, comparing substrings of value's length, and returns the
        /// first match position or -1; it is used here to find the quote that opens the assembly
        /// string.
        /// </summary>
        private int LeftIndexOf(string s, int start, string value)
        {
            int valueLength = value.Length;
            for (int ptStartIndex = start; ptStartIndex >= 0; ptStartIndex--)
            {
                if (s.Substring(ptStartIndex, valueLength) == value)
                {
                    return ptStartIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Opens and closes the file for every line and appends; OnExecute removes a working file
        /// left over from an earlier run first.
        /// </summary>
        public void AppendFile(string sFilename, string sLines)
        {
            StreamWriter outFile = new StreamWriter(sFilename, true);
            outFile.Write(sLines + "\r\n");
            outFile.Close();
        }
    }
}
