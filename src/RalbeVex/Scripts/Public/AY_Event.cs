/*
 * Wraps the optional payload that AY_EventDispatcher.Dispatch hands to listeners.
 */
namespace RalbeVex.Public
{
    public class AY_Event
    {
        public object data;

        public AY_Event(object data)
        {
            this.data = data;
        }
    }
}
