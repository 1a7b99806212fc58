/*
 * A tag field change that a subscriber may refuse: the raiser awaits ResultTask, which completes
 * when a subscriber calls SetResult.
 */
using Modbus.Domain.Enums;
using Modbus.Domain.ValueObjects;

namespace Modbus.Infrastructure.Presentation.Events
{
    internal class TagFieldChangedWithResultEventArgs : TagFieldChangedEventArgs
    {
        private readonly TaskCompletionSource<bool> _result = new();

        public TagFieldChangedWithResultEventArgs(Tag? tag, string? newValue, TagUpdateType updateType, bool isBitElement, int? bitIndex = null)
            : base(tag, newValue, updateType, isBitElement, bitIndex)
        {
        }

        public Task<bool> ResultTask => _result.Task;

        public void SetResult(bool result) => _result.TrySetResult(result);
    }
}
