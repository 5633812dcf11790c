/*
 * Exception whose message is a resource format string filled with the name of the missing
 * resource.
 */
using System;
using NORSAVAN.BuildTasks.Common.Properties;

namespace NORSAVAN.BuildTasks.Common
{
	[Serializable]
	public class MissingResourceException : Exception
	{
		public MissingResourceException(string resource) : base(string.Format(Resources.MissingResourceMessage, resource))
		{
			
		}
	}
}
