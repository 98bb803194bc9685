// Stand-in for the Ixtarex engine's MenuManager system (native engine library absent).
namespace Ixtarex.Engine
{
	public class MenuManager : ISystem
	{
		public string Language { get; private set; }

		public void SetLanguage(string language) => Language = language;

		public void ShowCannotGoBack() { }

		public void ClearFonts() { }

		void ISystem.OnCreate() { }
		void ISystem.OnUpdate(double dt) { }
		void ISystem.OnDestroy() { }
	}
}
