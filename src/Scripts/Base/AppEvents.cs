/*
 * Declares the SetPause event carrying a pause flag and a helper that raises it; its attribute
 * marks handlers as not required.
 */
using static GEvents;

public static class AppEvents
{
    public static void RaiseSetPause(bool pause)
    {
        ActionEvent<SetPause>.Call(new SetPause(pause));
    }

    [EventDescription(HandlerRequirement = HandlerRequirementType.NotRequired)]
    public class SetPause: ActionEvent<SetPause>
    {
        public SetPause(bool pause)
        {
            Pause = pause;
        }

        public bool Pause { get; private set; }
    }
}
