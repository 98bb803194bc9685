/*
 * Keeps one Label for each LabelTarget component, creating it when the component is added and
 * disposing it when the component is removed or the system stops. Adding and removing are posted
 * to the world context, so the dictionary is changed there rather than inside the component
 * callbacks.
 */
using System.Collections.Generic;
using Game.Labels;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace UserInterface.Labels
{
	[ComponentSystem(ComponentSystemCreationMode.Synced)]
	public class LabelSystem : ComponentSystem<LabelTarget>
	{
		private Dictionary<LabelTarget, Label> labels = new Dictionary<LabelTarget, Label>();

		public override void OnStop()
		{
			labels.Values.ForEach(label => label.Dispose());
			labels.Clear();
		}

		protected override void OnComponentAdded(Component component, ComponentGroup group)
		{
			GameApplication.Instance.World.Context.Post(() => ComponentAdded((LabelTarget)component));
		}

		protected override void OnComponentRemoved(Component component, ComponentGroup group)
		{
			GameApplication.Instance.World.Context.Post(() => ComponentRemoved((LabelTarget)component));
		}

		private void ComponentAdded(LabelTarget labelHolder)
		{
			labels[labelHolder] = new Label(labelHolder);
		}

		private void ComponentRemoved(LabelTarget labelHolder)
		{
			// A target with no entry is ignored; otherwise its label is disposed before the entry
			// is dropped.
			if (labels.TryGetValue(labelHolder, out var label))
			{
				label.Dispose();
				labels.Remove(labelHolder);
			}
		}
	}
}
