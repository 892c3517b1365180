using System.ComponentModel;

namespace Dazzle.Enumeration
{
    /// <summary>
    /// A collection that raises its members' property changes itself, with the member as sender.
    /// </summary>
    public interface IMemberPropertyCollectionChanged
    {
        bool MonitorMemberPropertyChanges { get; set; }

        event PropertyChangedEventHandler MemberPropertyChanged;
    }
}
