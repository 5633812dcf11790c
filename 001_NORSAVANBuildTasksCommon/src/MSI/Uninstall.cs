namespace NORSAVAN.BuildTasks.Common.MSI
{
    public class Uninstall : MsiBaseTask
    {
        /// <summary>
        /// The package name is inserted unquoted, so a path containing spaces has to be quoted by
        /// the caller.
        /// </summary>
        private const string _arguments = @"/uninstall {0} /passive";

        protected override string CreateArguments(string package)
        {
            return string.Format(_arguments, package);
        }
    }
}
