namespace NORSAVAN.BuildTasks.Common.MSI
{
    public class Uninstall : MsiBaseTask
    {
        /// <summary>
        /// The package name is quoted, so a path containing spaces stays one argument.
        /// </summary>
        private const string _arguments = @"/uninstall ""{0}"" /passive";

        protected override string CreateArguments(string package)
        {
            return string.Format(_arguments, package);
        }
    }
}
