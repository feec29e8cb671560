/*
 * Extension on Task that returns at once without observing the task.
 */
using GenLib.Utils;
using System.Threading.Tasks;

namespace WeighbridgeModule.Utils
{
    static class TaskExtensions
    {
        public static void FireAndForget(this Task task) {
            // no op
        }
    }
}
