/*
 * Bundles a name, a Task and a string callback, with no behavior.
 */
using System;
using System.Threading.Tasks;

namespace Tortabex.Service
{
    public class TaskData
    {

        public string Name { get; set; }

        public Task Tasks { get; set; }

        public Action<string> CallBack { get; set; }
    }

}
