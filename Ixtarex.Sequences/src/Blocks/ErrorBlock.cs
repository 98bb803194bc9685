using Ixtarex.Logs;

namespace Ixtarex.Sequences.Blocks
{
    /// <summary>
    /// Placeholder inserted for a block that failed to load, keeping its name and links so the
    /// sequence still loads and flows on.
    /// </summary>
    [SequenceBlock("Error", null, false)]
    public class ErrorBlock : ActionBlock
    {
        public Connection InConnection { get; private set; }
        public Connection OutConnection { get; private set; }

        [BlockProperty]
        public string OriginalBlockName { get; set; }

        [BlockProperty]
        public string ErrorMessage { get; set; }

        public ErrorBlock() : base()
        {
            InConnection = AddInput("in");
            OutConnection = AddEventOutput("out");
        }

        public override void Init()
        {
            base.Init();
            Text = "DISABLED:" + OriginalBlockName;
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // Logs on every run rather than once.
            Log.AddEntry(LogLevel.Warning, OriginalBlockName + " block could not be loaded and won't execute. It has been replaced by a generic block");

            // The flow continues through out, with an Undefined result rather than Failure.
            result.Set(OutConnection, BehaviorTreeFlowResult.Undefined);
        }
    }
}
