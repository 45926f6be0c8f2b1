using Calleria.Tools.Common;
using Xunit;

namespace Calleria.Tests
{
    // Task.taskList is how BackupNotify finds whether a program is already running.
    public class TaskTests
    {
        [Fact]
        public void TaskListFindsARunningProcessByExactNameOnly()
        {
            var self = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            Assert.True(new Task().taskList(self));
            Assert.False(new Task().taskList(self.ToUpperInvariant() + "-none"));
        }
    }
}
