/*
 * Tints a character's material by fading a shader mix amount. Init must run after
 * MaterialComponent is set, and it reads the current mix amount and colour as defaults.
 * ColorCharacter sets the mix colour at once and fades the amount to TargetColorMixAmount.
 * ColorCharacterToDefault fades only the amount back and leaves the colour as it is. Each fade
 * runs as a new Coroutine component on the material's object.
 */
using System.Collections;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;
using Color = Ixtarex.Engine.Color;

namespace Game.Characters.Animators.Randall
{
	public class CharacterColorer
	{
		public MaterialComponent MaterialComponent { get; set; }
		public float TargetColorMixAmount { get; set; }
		public Time ColorTransitionTime { get; set; }

		private MaterialProperty<float> colorMixAmount;
		private MaterialProperty<Color> mixColor;
		private float defaultColorMixAmount;
		private Color defaultMixColor;

		public void Init()
		{
			colorMixAmount = new MaterialProperty<float>(MaterialComponent, "ColorMixAmount");
			mixColor = new MaterialProperty<Color>(MaterialComponent, "MixColor");

			defaultColorMixAmount = colorMixAmount.Value;
			defaultMixColor = mixColor.Value;
		}

		public void ColorCharacter(Color color)
		{
			mixColor.Value = color;
			AddCoroutineInterpolateColorMixAmount(TargetColorMixAmount);
		}

		public void ColorCharacterToDefault()
		{
			AddCoroutineInterpolateColorMixAmount(defaultColorMixAmount);
		}

		private void AddCoroutineInterpolateColorMixAmount(float targetColorMixAmount)
		{
			var coroutine = InterpolateColorMixAmount(targetColorMixAmount);
			MaterialComponent.GameObject.AddComponent<Coroutine>(coroutine);
		}

		private IEnumerator InterpolateColorMixAmount(float targetColorMixAmount)
		{
			var lerp = 0f;
			var startMixColor = colorMixAmount.Value;

			while (colorMixAmount.Value != targetColorMixAmount)
			{
				lerp += MaterialComponent.World.DeltaTime / ColorTransitionTime;
				// Once lerp reaches 1 the exact target is written, and that ends the loop. For
				// example, 0.1 s frames over a 0.5 s transition take about five frames.
				colorMixAmount.Value = lerp < 1f ? GameMath.Lerp(startMixColor, targetColorMixAmount, lerp) : targetColorMixAmount;
				yield return null;
			}
		}
	}
}
