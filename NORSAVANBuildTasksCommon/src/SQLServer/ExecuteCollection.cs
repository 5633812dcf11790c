/*
 * Runs each SQL script file in a semicolon-separated list through SqlScriptHelper against one
 * connection, with placeholder values read once from an XML property file. Scripts run in list
 * order, and the first failed script or exception ends the task with false. ProcessScript
 * separately writes a copy of a script with each key replaced by its value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.SQLServer
{
	public class ExecuteCollection:TaskBase
	{
		private const string _propertyPath="/Properties/Property";
		private const string _propertyName = "Name";

	    /// <summary>
	    /// Gets or sets the connection string.
	    /// </summary>
	    /// <value>The connection string.</value>
	    [Required]
		public string ConnectionString { get; set; }

		/// <summary>
		/// whole content of the files seperated with ;
		/// </summary>
		/// <value>The scripts.</value>
		public string Scripts { get; set; }

		public string PropertyFile { get; set; }

		protected override bool OnExecute()
		{
		    // With no scripts the property file is never read, so it may then be absent.
		    if(string.IsNullOrEmpty(Scripts))
		    {
                Log.LogWarning("There were no sql scripts to be processed.");
                return true;
		    }
			// This load is outside the try below, so a missing or malformed property file reaches
			// TaskBase.Execute, which logs it and returns false.
			var variables=GetVariables(PropertyFile);
			foreach (var fileName in Scripts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
                try
                {
                    var file = new FileInfo(fileName);
                    using (FileStream stream = file.OpenRead())
                    {
                        using (var helper = new SqlScriptHelper(new DirectoryInfo(Environment.CurrentDirectory), stream, variables, ConnectionString, this))
                        {
                            // A failed script stops the loop, and later scripts are not run.
                            if (!helper.Execute())
                                return false;
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    Log.LogErrorFromException(exception);
                    return false;
                }
			}
			return true;
		}

		private static IEnumerable<KeyValuePair<string,string>> GetVariables(string variablesFilePath)
		{
			var variablesFile = new XmlDocument();
			// External references such as a DTD are not fetched while loading.
			variablesFile.XmlResolver = null;
			variablesFile.Load(variablesFilePath);
			var properties=variablesFile.SelectNodes(_propertyPath);
			return properties == null ? 
				new List<KeyValuePair<string, string>>() : 
				properties.Cast<XmlNode>().
					Where(node => node is XmlElement).
						Select(node => new KeyValuePair<string, string>(node.Attributes[_propertyName].Value,node.InnerText)).
						ToList();
		}

        /// <summary>
        /// Keys are replaced as plain text in list order, so a value inserted earlier can be
        /// matched by a later key.
        /// </summary>
        internal static void ProcessScript(string fileName, string tempFile, List<KeyValuePair<string, string>> variables)
        {
            //Read the sql script into a string
            var content = new StringBuilder();
            using (var reader = new StreamReader(fileName))
            {
                content.Append(reader.ReadToEnd());
            }

            // replace variables using the content of the string
            variables.ForEach(variable => content.Replace(variable.Key, variable.Value));

            //Create a temp script which will be executed
            var file = new FileInfo(tempFile);
            if (file.Exists)
            {
                file.Delete();
            }
            using (var writer = new StreamWriter(file.FullName))
            {
                writer.Write(content.ToString());
                writer.Flush();
                writer.Close();
            }
        }
	}
}
