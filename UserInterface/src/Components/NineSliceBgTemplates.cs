/*
 * Lists three named background templates, with Default as the zero value.
 */
namespace UserInterface.Components
{
    public enum NineSliceBgTemplates
    {
        Default,
        TaskListStory,
        DailyLoginLuggage
    }
}
