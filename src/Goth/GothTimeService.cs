/*
 * Supplies the framework's time service with the system clock's current UTC time.
 */
using System;
using CoreFramework;

namespace Goth
{
	public sealed class GothTimeService : TimeService
	{
		public override DateTime GetUTCNow()
		{
			return DateTime.UtcNow;
		}
	}
}
