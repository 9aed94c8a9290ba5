using Core.Common;

namespace FirmwareManager.Common.WorkHandlers
{
    /// <summary>
    /// What a work handler ends with: its progress state and, where it has one, the value it
    /// produced.
    /// </summary>
    public class WorkHandlerResult
    {
        public WorkHandlerResult(ProgressState status)
            : this(status, null)
        {
        }

        public WorkHandlerResult(ProgressState status, object value)
        {
            this.Status = status;
            this.Value = value;
        }

        public ProgressState Status { get; }

        public object Value { get; }

        public static implicit operator WorkHandlerResult(ProgressState status)
        {
            return new WorkHandlerResult(status);
        }
    }
}
