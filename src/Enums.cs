/*
 * Environments, session types, the app's views and the actions a view opens with; each None is
 * zero, the default value.
 */
namespace Caldevan
{
    public enum CaldevanEnvironment
    {
        Live,
        Stage,
        Dev,
        Release,
        Test,
        Preview
    }

    public enum CaldevanSessionType
    {
        None,
        Caldevan
    }

    public enum CaldevanViews
    {
        None,
        LiveTV,
        LiveEvents,
        Movies,
        Clips,
        Radio
    }

    public enum CaldevanViewActions
    {
        None,
        Show,
        Play
    }
}
