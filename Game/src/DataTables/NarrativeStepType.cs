/*
 * Kinds of narrative step, from speech bubbles to transitions, with END as the final member.
 */
namespace Game.DataTables
{
    public enum NarrativeStepType
    {
        SpeechBubble,
        ThoughtBubble,
        PhotoShoot,
        ActionPrompt,
        Animation,
        UnlockRegion,
        CinematicStep,
        Transition,
        TLEPhotoShoot,
        CloseButton,
        END
    }
}
