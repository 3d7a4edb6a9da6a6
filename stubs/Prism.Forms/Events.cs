// Stand-in for Prism.Events (Prism is not served): the event aggregator the view models are given.
namespace Prism.Events
{
    public interface IEventAggregator
    {
    }

    public class EventAggregator : IEventAggregator
    {
    }
}
