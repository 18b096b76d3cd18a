// Stand-in for the proprietary Common framework's AshBackgroundWorker: a BackgroundWorker that
// carries the caller's data to the work and completion handlers.
using System.ComponentModel;

namespace Common
{
    public class AshBackgroundWorker : BackgroundWorker
    {
        public object UserData { get; set; }
    }
}
