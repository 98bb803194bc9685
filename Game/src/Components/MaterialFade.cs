/*
 * Pushes a single fade value to every material component on the owning object that has a property
 * named after Fade. OnStart takes a snapshot of those materials and their blend modes. Each Fade
 * set, start and stop then writes the value to them. Below 1 it switches them to alpha blending,
 * and at 1 or more it restores the blend mode from the snapshot.
 */
using System.Linq;
using System.Collections.Generic;

using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
	[Component]
	public class MaterialFade : Component, IFastAccess
	{
		/// <summary>
		/// Blend mode each material had at start, restored whenever fade is 1 or more.
		/// </summary>
		private readonly Dictionary<MaterialComponent, BlendMode> defaultBlendModes = new Dictionary<MaterialComponent, BlendMode>();
		private IEnumerable<MaterialComponent> materialComponents;
		private float fade = 1.0f;

		private const string kFadePropertyName = nameof(Fade);

		public float Fade
		{
			get
			{
				return this.fade;
			}

			set
			{
				this.fade = value;

				UpdateFade();
			}
		}

		public override void OnStart()
		{
			// ToList fixes the set at start, so material components added later are never faded.
			materialComponents = this.EnumerateFadeableMaterials().ToList();
			foreach (MaterialComponent material in materialComponents)
			{
				defaultBlendModes[material] = material.Blend;
			}

			UpdateFade();
		}

		public override void OnStop()
		{
			UpdateFade();
		}

		private IEnumerable<MaterialComponent> EnumerateFadeableMaterials()
		{
			return this.GameObject.AllComponents.OfType<MaterialComponent>().Where(m => m.HasProperty(kFadePropertyName));
		}

		private void UpdateFade()
		{
			// Without a parent, or before start, nothing is touched; the stored fade is applied on
			// the next set or start.
			if (this.GameObject.Parent == null || materialComponents == null)
			{
				return;
			}

			foreach (MaterialComponent material in materialComponents)
			{

				// For example, fade 0.5 forces alpha blending, while 1.0 or 1.2 restores the
				// recorded mode.
				if ( fade < 1.0f)
				{
					material.Blend = BlendMode.Alpha;
				}
				else
				{
					material.Blend = defaultBlendModes[material];
				}

				material.SetPropertyValue(kFadePropertyName, fade);
			}
		}
	}
}
