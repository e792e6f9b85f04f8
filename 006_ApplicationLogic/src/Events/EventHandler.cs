/*
 * Empty class; its name hides System.EventHandler for code in this namespace.
 */
namespace ApplicationLogic.Events
{
    public class EventHandler
    {
        public EventHandler()
        {
 
        }


    }
}
