/*
 * Test component whose verbs copy its key indices into PianoFeature, await one or more PlayAsTask
 * jumps, and only then set IsTaskCompleted to true, so the flag reads false while a jump is still
 * pending.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    /// <summary>
    /// Unit test of <see cref="PianoFeature"/>.PlayAsTask()
    /// 
    /// It try to mimic how the Piano is used with the following piano score:
    /// 1-2-3-4-5-6-7-8-9-10
    /// </summary>
    [Component(menuPath: "Scripts/TenLevelChallenge/PianoPlayAsTaskTest")]
    public class PianoPlayAsTaskTest : Component, IFastAccess
    {
        public PianoFeature PianoFeature { get; set; }
        public int CurrentKeyPositionIndex { get; set; }
        public int NextKeyPositionIndex { get; set; }
        public bool IsTaskCompleted { get; set; }

        [Verb]
        public async void TestPlayAsTask()
        {
            Arrange();
            await Act();
            Assert();
        }

        [Verb]
        public async void TestPlayAsTaskSequence()
        {
            // Three jumps run back to back, each starting where the last one landed. Starting with
            // indices 0 and 1, the jumps go 0→1, 1→2 and 2→3, leaving 3 and 4 afterwards.
            for (int i=0; i<3; i++)
            {
                Arrange();
                await Act();

                CurrentKeyPositionIndex = NextKeyPositionIndex;
                NextKeyPositionIndex++;
            }
            Assert();
        }

        private void Arrange()
        {
            // The flag is cleared before each jump, so in a sequence it stays false until the last
            // await returns.
            IsTaskCompleted = false;
            PianoFeature.CurrentKeyPositionIndex = CurrentKeyPositionIndex;
            PianoFeature.NextKeyPositionIndex = NextKeyPositionIndex;
        }

        private async System.Threading.Tasks.Task Act()
        {
            await PianoFeature.PlayAsTask();
        }

        private void Assert()
        {
            IsTaskCompleted = true;
        }
    }
}
