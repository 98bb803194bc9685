/*
 * Per-level limits that an activated NarrativeCamera reads in place of its defaults; this object's
 * world position also serves as the dolly orbit center.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Templates;
using System;

namespace Game.Narrative
{
	public class NarrativeCameraDolly : Component, IFastAccess
	{
		public float MaxPanDistance { get; set; } = 10;
		public float ZoomRange { get; set; } = 2;
		public float DollyMaxRangeDegrees { get; set; } = 30;
	}
}
