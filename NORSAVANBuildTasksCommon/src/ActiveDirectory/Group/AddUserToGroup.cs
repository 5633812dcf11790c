/*
 * Wraps the AddUser task from Microsoft.Sdc.Tasks.ActiveDirectory.Group by copying this task's
 * host object, build engine and properties into a new instance, then returns that instance's
 * Execute result as its own.
 */
namespace NORSAVAN.BuildTasks.Common.ActiveDirectory.Group
{
    using System;

    using Microsoft.Build.Framework;
    using Microsoft.Sdc.Tasks.ActiveDirectory.Group;

    public class AddUserToGroup : TaskBase
    {
        #region Properties

        [Required]
        public string UserName { get; set; }

        [Required]
        public string GroupName { get; set; }

        public string UserDomain { get; set; }

        [Required]
        public string EnsureUserIsInGroup { get; set; }

        #endregion Properties

        protected override bool OnExecute()
        {
            base.Log.LogMessage(string.Format("Adding user {0} to group {1}", this.UserName, this.GroupName));
            // Logs True or False to show whether UserDomain will be passed on as a domain.
            base.Log.LogMessage(IsDomain(this.UserDomain).ToString());
            var adUserTask = new AddUser
            {
                HostObject = base.HostObject,
                BuildEngine = base.BuildEngine,
                UserDomain = IsDomain(this.UserDomain) ? this.UserDomain : null,
                UserName = this.UserName,
                GroupName = new[] { this.GroupName },
                EnsureUserIsInGroup = bool.Parse(EnsureUserIsInGroup)
            };
            return adUserTask.Execute();
        }

        /// <summary>
        /// A domain counts only when it is non-empty and differs, ignoring case, from this
        /// machine's name; e.g. "BUILD01" on machine build01 gives false, and the user is then
        /// passed with a null domain.
        /// </summary>
        private static bool IsDomain(string domain)
        {
            return !string.IsNullOrEmpty(domain) && Environment.MachineName.ToLower() != domain.ToLower();
        }
    }
}
