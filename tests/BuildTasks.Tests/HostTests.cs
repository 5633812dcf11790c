using System;
using System.IO;
using NORSAVAN.BuildTasks.Common.ActiveDirectory.Group;
using NORSAVAN.BuildTasks.Common.ActiveDirectory.User;
using NORSAVAN.BuildTasks.Common.Tools;
using Xunit;

namespace BuildTasks.Tests
{
	/// <summary>
	/// Tasks whose host (GAC, Windows folder, directory service) Mono lacks or the Sdc stand-ins take.
	/// </summary>
	public class HostTests : TaskTest
	{
		[Fact]
		public void GacTasks_ReportMonosMissingPublishAsTaskError()
		{
			// Mono's Publish throws NotImplementedException when it is made, before the task's own
			// ContinueOnError is looked at; TaskBase turns that into a logged error.
			Assert.False(Task(new AddAssemblyToGac { AssemblyPathes = "a.dll", ContinueOnError = true }).Execute());
			Assert.False(Task(new RemoveAssemblyFromGac { AssemblyPathes = "a", ContinueOnError = true }).Execute());
			// Both tasks fail even with ContinueOnError set, and each adds exactly one error.
			Assert.Equal(2, Engine.Errors.Count);
			Assert.All(Engine.Errors, e => Assert.StartsWith("The task failed for the following reason : The method or operation is not implemented.", e));
		}

		[Fact]
		public void BackupAssembly_FailsWithoutMachineWindowsDirectory()
		{
			Assert.False(Task(new BackupAssembly { Assemblies = "a.dll", BackupDirectory = Path.Combine(Dir, "b") }).Execute());
			// The whole error list must equal this single message, so the task stops at its first
			// check.
			Assert.Equal(new[] { "Assembly directory is empty!" }, Engine.Errors);
		}

		[Fact]
		public void AddUserToGroup_PassesTheDomainOnlyWhenItIsNotThisMachine()
		{
			Assert.True(Task(new AddUserToGroup { UserName = "u", GroupName = "g", UserDomain = "CORP", EnsureUserIsInGroup = "true" }).Execute());
			Assert.True(Task(new AddUserToGroup { UserName = "u", GroupName = "g", UserDomain = Environment.MachineName.ToUpper(), EnsureUserIsInGroup = "False" }).Execute());
			Assert.Contains("AddUser: user 'u' of domain 'CORP' to groups 'g' (EnsureUserIsInGroup=True)", Engine.Messages);
			Assert.Contains("AddUser: user 'u' of domain '' to groups 'g' (EnsureUserIsInGroup=False)", Engine.Messages);
		}

		[Fact]
		public void GrantUserPrivilege_PassesTheDomainOnlyWhenItIsNotThisMachine()
		{
			Assert.True(Task(new GrantUserPrivilege { UserName = "u", DomainName = "CORP", Privilege = "SeServiceLogonRight" }).Execute());
			Assert.True(Task(new GrantUserPrivilege { UserName = "u", Privilege = "SeBatchLogonRight" }).Execute());
			Assert.Contains("GrantPrivilege: privilege 'SeServiceLogonRight' to user 'u' of domain 'CORP'", Engine.Messages);
			Assert.Contains("GrantPrivilege: privilege 'SeBatchLogonRight' to user 'u' of domain ''", Engine.Messages);
		}

		[Fact]
		public void UserDelete_ThrowsWithoutAWinNTDirectory()
		{
			// Unlike the GAC tasks, this failure is expected as an exception escaping Execute, not
			// as a false result.
			Assert.ThrowsAny<Exception>(() => Task(new NORSAVAN.BuildTasks.Common.ActiveDirectory.User.Delete { UserName = "u" }).Execute());
		}
	}
}
