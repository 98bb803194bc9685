// Stand-in for the Ixtarex engine's CreateOptions (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	[Flags]
	public enum CreateOptions
	{
		None = 0,
		SuspendCreate = 1 << 0,
		Headless = 1 << 1,
		ForcePooled = 1 << 2,
		ForceUnpooled = 1 << 3,
		SupportExternalReference = 1 << 4,
		RenameDuplicate = 1 << 5,
		Disabled = 1 << 6,
		EditorOnly = 1 << 7,
		Unordered = 1 << 8,
		CanNotSave = 1 << 9,
		DontDestroyOnLoad = 1 << 10,
		CampaignObject = 1 << 11,
		CreateHierarchy = 1 << 12,
		CreateMipmaps = 1 << 13,
		Instantiate = 1 << 14,
		Local = 1 << 15,
		PositionPivot = 1 << 16,
		PositionRotation = 1 << 17,
		ReloadAsync = 1 << 18,
		ReuseStructure = 1 << 19,
		Static = 1 << 20,
		Synchronous = 1 << 21,
	}
}
