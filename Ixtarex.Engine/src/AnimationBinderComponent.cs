/*
 * Loads animation from one or more .bdae files, binds the resulting native animator to the owning
 * game object, and, when culling is enabled, keeps an AnimationCullerComponent attached while the
 * clip plays. OnCreate posts the first Load to the world context, and after that any assignment to
 * Filenames reloads. Load picks one of three sources: a single file opened directly, several files
 * read from a baked package, or several files with no package assembled in memory through
 * AnimationSet and AnimationDictionary. A successful load applies track filters and then writes
 * the stored clip, time, loop and scale settings to the new animator. Bake writes a COLLADA
 * animation package that lists each file and its clips, then converts it to the package path.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using glitch.collada;
using System.Security.Cryptography;
using System.Text;
using Ixtarex.Util;
using Ixtarex.Sequences;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
public partial class AnimationBinderComponent : BaseAnimatorComponent, IAnimator, IBakeable, ICinematicPlayable
{
	/// <summary>
	/// Set only after the deferred first Load, so any Filenames assignment made before then stores
	/// the list without loading.
	/// </summary>
	bool isCreated;

	List<string> filenames = new List<string>();
	Dictionary<string, int> currentClip_Values = new Dictionary<string, int>();
	List<string> filterPositionTracks = new List<string>();
	List<string> filterRotationTracks = new List<string>();

	/// <summary>
	/// Hashes the component's Path with '/' and ':' turned into '.', then casts the hash to uint so
	/// the decimal text carries no minus sign.
	/// </summary>
	string BakedDataPath
	{
		get
		{
			return BakeableExtension.GetBakedDataPath(this, ((uint)HashSum.FromObject(Path.Replace('/', '.').Replace(':', '.')).Value).ToString());
		}
	}

	string AnimationPackageFilename
	{
		get
		{
			return GameApplication.GetAbsolutePath(BakedDataPath + ".bdae").Replace('\\', '/').Replace('#', '-');
		}
	}

	/// <summary>
	/// Non-null only when exactly one file is listed. Load uses this to choose the direct
	/// single-file path, and any other count falls through to the package paths.
	/// </summary>
	string Filename
	{
		get
		{
			if (Filenames.Count != 1)
			{
				return null;
			}

			return Filenames[0];
		}
	}

	/// <summary>
	/// Raised once per Load. It passes false on a missing file or a null animator, and otherwise
	/// passes the final valid flag, which is false when Filenames is empty.
	/// </summary>
	public event Action<bool> OnLoaded;

	[FileName("Bdae animation", "*.bdae")]
	public List<string> Filenames
	{
		get
		{
			return filenames;
		}
		// Reloads only after creation and only when no entry is null or whitespace. Changing the
		// list in place does not trigger a reload.
		set
		{
			filenames = value;
			if (isCreated)
			{
				if (filenames.Where(x => string.IsNullOrWhiteSpace(x)).Any() == false)
				{
					Load();
				}
			}
		}
	}

	public List<string> FilterPositionTracks
	{
		get
		{
			return filterPositionTracks;
		}
		set
		{
			filterPositionTracks = value;
		}
	}

	public List<string> FilterRotationTracks
	{
		get
		{
			return filterRotationTracks;
		}
		set
		{
			filterRotationTracks = value;
		}
	}

	[Browsable(false)]
	public bool GenerateUniqueID { get; set; }

	public bool RandomizeTimeOffset { get; set; }

	bool loop;

	/// <summary>
	/// Seeded with 1 and shared by every instance, so the random start offsets repeat from run to
	/// run in the order OnStart is called.
	/// </summary>
	static Random random = new Random(1);

	/// <summary>
	/// Builds a name-to-name map for the Choice attribute on CurrentClipName. Dictionary.Add throws
	/// if two clips share a name.
	/// </summary>
	private Dictionary<string, string> CurrentClipName_Values
	{
		get
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for (int i = 0; i < ClipCount; i++)
			{
				string clip = GetClipName(i);
				dictionary.Add(clip, clip);
			}
			return dictionary;
		}
	}

	[Choice("CurrentClipName_Values"), AnimationClip]
	public string CurrentClipName
	{
		get
		{
			return GetClipName(CurrentClip_private);
		}
		// An unknown name, or an index outside 0 to ClipCount minus one, leaves the current clip
		// unchanged.
		set
		{
			int clipIndex = GetClipIndex(value);
			if (0 <= clipIndex && clipIndex < ClipCount)
			{
				CurrentClip_private = clipIndex;
			}
		}
	}

	/// <summary>
	/// The getter returns the managed cache rather than the native value, and Initialize relies on
	/// that to restore the loop flag on a new animator.
	/// </summary>
	public bool Loop
	{
		get
		{
			return loop;
		}
		set
		{
			loop = value;
			Loop_private = value;
		}
	}

	protected override void OnCreate()
	{
		base.OnCreate();
		// Load is deferred to the world context, and the Destroyed check skips it if the component
		// is destroyed before the callback runs.
		World.Context.Post(x =>
		{
			if (Destroyed == false)
			{
				Load();
				isCreated = true;
			}
		}, null);
	}

	public override void OnStart()
	{
		base.OnStart();
		if (RandomizeTimeOffset)
		{
			// Picks a start time in [0, CurrentClipLength); for example, a draw of 0.25 with a
			// 2000 ms clip starts at 500.
			TimeMS = (float)random.NextDouble() * CurrentClipLength;
		}
	}
	public AnimationCullerComponent animCullerComp;

	/// <summary>
	/// Only a culler this component added is ever removed, and it is removed once a non-looping
	/// clip is paused or past its end. Otherwise a culler is added when the clip loops or is
	/// running forward inside its length, provided the object has no culler at all.
	/// </summary>
	public override void OnUpdate()
	{
		base.OnUpdate();
		if (AnimationCullerComponent.AnimationCullerEnabled)
		{
			if(animCullerComp != null)
			{
				if(Loop == false && (TimeScale == 0 || TimeMS >= CurrentClipLength))
				{
					GameObject.RemoveComponent(animCullerComp);
					animCullerComp = null;
				}
			}
			else
			{
				float time = TimeMS;
				if (Loop || (time >= 0 && time < CurrentClipLength && TimeScale > 0))
				{
					var cullerComp = GameObject.GetComponent<AnimationCullerComponent>();
					if (cullerComp == null)
					{
						animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();
					}
				}
			}
		}
	}

	public override void OnStop()
	{
		base.OnStop();

		if(animCullerComp != null)
		{
			GameObject.RemoveComponent(animCullerComp);
			animCullerComp = null;
		}

	}

	public override void OnActivate()
	{
		Activate_private();
	}

	public override void OnDeactivate()
	{
		Deactivate_private();
	}

	/// <summary>
	/// Position tracks get only the position filter flag and rotation tracks only the rotation
	/// flag, with both enable flags false. A track in both lists gets two calls, and the filter is
	/// enabled only if either list is non-empty.
	/// </summary>
	public void SetAnimationFilter()
	{
		foreach (var trackUID in FilterPositionTracks)
		{
			SetAnimationFilter(trackUID, true, false, false, false);
		}
		foreach (var trackUID in FilterRotationTracks)
		{
			SetAnimationFilter(trackUID, false, true, false, false);
		}
		if (FilterPositionTracks.Count > 0 || FilterRotationTracks.Count > 0)
		{
			EnableAnimationFilter();
		}
	}

	string GetMd5Hash(MD5 md5Hash, string input)
	{
		// Convert the input string to a byte array and compute the hash.
		byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

		// Create a new Stringbuilder to collect the bytes
		// and create a string.
		StringBuilder sBuilder = new StringBuilder();

		// Loop through each byte of the hashed data 
		// and format each one as a hexadecimal string.
		data.ForEach(x => sBuilder.Append(x.ToString("x2")));

		// Return the hexadecimal string.
		return sBuilder.ToString();
	}

	/// <summary>
	/// Gives each child whose own binder does not have GenerateUniqueID set, including children
	/// with no binder, a NodeId of '_' plus the 32-character hex MD5 of its Path plus '-node'.
	/// </summary>
	void CreateUniqueID()
	{
		MD5 md5Hash = MD5.Create();
		GameObject.AllChildren.Where(g => g.GetComponent<AnimationBinderComponent>()?.GenerateUniqueID != true).ForEach(g => g.NodeId = "_" + GetMd5Hash(md5Hash, g.Path) + "-node");
	}

	/// <summary>
	/// Load calls this first, so any ids from an earlier CreateUniqueID are replaced by the
	/// name-based form before binding.
	/// </summary>
	void ResetUid()
	{
		GameObject.AllChildren.ForEach(g => g.NodeId = g.Name + "-node");
	}

	void Load()
	{
		bool valid = false;
		string sceneUid = null;
		// A plain object is first bound to a dummy scene so it becomes a COLLADA root, and its
		// name plus '-node' becomes the scene uid. Otherwise the uid stays null.
		if (GameObject.IsColladaRoot() == false && GameObject.IsColladaNode() == false)
		{
			ConvertToColladaRootNode();
			sceneUid = GameObject.Name + "-node";
		}

		ResetUid();

		if (string.IsNullOrWhiteSpace(Filename) == false)
		{
			if (GlfStream.Exists(Filename) == false)
			{
				OnLoaded?.Invoke(false);
				return;
			}
			IntPtr animationBinderNode = ColladaDatabase.ConstructAnimator(Filename);
			if (animationBinderNode == IntPtr.Zero)
			{
				OnLoaded?.Invoke(false);
				return;
			}
			if(animCullerComp == null && AnimationCullerComponent.AnimationCullerEnabled)
			{
				var cullerComp = GameObject.GetComponent<AnimationCullerComponent>();
				if(cullerComp == null)
				{
					animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();
				}
			}
			// SkipColladaRootNodeChildren is cleared only for the bind and then set to true,
			// whatever value it held before.
			if (GenerateUniqueID)
			{
				CreateUniqueID();
				IrrFactory.SkipColladaRootNodeChildren = false;
				BindAnimationToNode(animationBinderNode, false, sceneUid);
				IrrFactory.SkipColladaRootNodeChildren = true;
			}
			else
			{
				BindAnimationToNode(animationBinderNode, false, sceneUid);
			}
			valid = true;
		}
		else if (Filenames.Count > 0)
		{
			if (GlfStream.Exists(AnimationPackageFilename) == false)
			{
				var animationSet = new AnimationSet();
				var dictionary = new AnimationDictionary(animationSet);
				// Counts only databases that loaded, so it matches the library order in
				// animationSet. With files A, B and C where B fails, A's clips get 0 and C's clips
				// get 1.
				int dummy = 0;
				foreach (var file in Filenames)
				{
					var importedDatabase = ColladaDatabase.FromFile(file, null);
					if (importedDatabase == null)
					{
						continue;
					}
					animationSet.AddAnimationLibrary(importedDatabase);
					for (int i = 0, count = importedDatabase.GetAnimationClipCount(); i < count; i++)
					{
						var clip = importedDatabase.GetAnimationClip(i);
						dictionary.AddClip(clip, dummy, i);
					}
					dummy++;
				}

				// The set is compiled and its dictionary handed to native code before the animator
				// is created from it.
				animationSet.Compile();

				SetAnimationDictionary_private(dictionary.Handle);

				IntPtr animationBinderNode = animationSet.CreateAnimator();

				if (GenerateUniqueID)
				{
					CreateUniqueID();
					IrrFactory.SkipColladaRootNodeChildren = false;
					BindAnimationToNode(animationBinderNode, false, sceneUid);
					IrrFactory.SkipColladaRootNodeChildren = true;
				}
				else
				{
					BindAnimationToNode(animationBinderNode, false, sceneUid);
				}
				valid = true;
			}
			else
			{
				IntPtr animationBinderNode = ColladaDatabase.ConstructAnimatorPackacge(AnimationPackageFilename);
				if (animationBinderNode == IntPtr.Zero)
				{
					OnLoaded?.Invoke(false);
					return;
				}
				if (GenerateUniqueID)
				{
					CreateUniqueID();
					IrrFactory.SkipColladaRootNodeChildren = false;
					BindAnimationToNode(animationBinderNode, true, sceneUid);
					IrrFactory.SkipColladaRootNodeChildren = true;
				}
				else
				{
					BindAnimationToNode(animationBinderNode, true, sceneUid);
				}
				valid = true;
			}
		}
		if (valid == true)
		{
			SetAnimationFilter();
			Initialize();
		}
		OnLoaded?.Invoke(valid);
	}

	/// <summary>
	/// The dummy scene is released in the finally block even if binding throws.
	/// </summary>
	void ConvertToColladaRootNode()
	{
		var scene = ColladaDatabase.ConstructScene("3d/Objects/Dummy.bdae", World, null);
		try
		{
			GameObject.BindToExistingSceneNode(scene, true);
		}
		finally
		{
			ColladaDatabase.ReleaseScene(scene);
		}
	}

	/// <summary>
	/// Each getter result is written back through its setter so the newly bound animator receives
	/// the values. For Loop, this sends the managed cache to native code.
	/// </summary>
	void Initialize()
	{
		CurrentClipName = CurrentClipName;
		TimeMS = TimeMS;
		Time = Time;
		Loop = Loop;
		TimeScale = TimeScale;
	}

	bool useBaseFileName;
	public bool UseBaseFileName
	{
		get { return useBaseFileName; }
		set { if (useBaseFileName != value) { useBaseFileName = value; } }
	}
	public bool IsDirty { get { return true; } }

	/// <summary>
	/// Each file becomes one animation element, named by the uint hash of its listed filename (the
	/// same name GetClips uses), with a url relative to the package file. Entries after the first
	/// are prefixed with Indent1 so they line up under the template's indentation.
	/// </summary>
	string GetAnimations()
	{
		return Filenames.Aggregate("", (string acc, string bdaeFilename) => {
			string fileName = GameApplication.GetAbsolutePath(bdaeFilename);
			string relative = MakeRelativePath(AnimationPackageFilename, fileName);
			return acc + (acc == "" ? "" : Indent1) + "<animation name='" + ((uint)HashSum.FromObject(bdaeFilename).Value).ToString() + "' url='" + relative + "' merge='0' />";
		});
	}

	/// <summary>
	/// Lists every clip of every loadable file, using the clip name for both id and clip, and skips
	/// any file that fails to open.
	/// </summary>
	string GetClips()
	{
		string clips = "";

		foreach (string filename in Filenames)
		{
			var database = ColladaDatabase.FromFile(GameApplication.GetAbsolutePath(filename), null);
			if (database == null)
			{
				continue;
			}
			for (int i = 0; i < database.GetAnimationClipCount(); i++)
			{
				clips += (clips == "" ? "" : Indent2) + "<clip id='" + database.GetAnimationClip(i) + "' animation='" + ((uint)HashSum.FromObject(filename).Value).ToString() + "' clip='" + database.GetAnimationClip(i) + "' />";
			}
		}

		return clips;
	}

	/// <summary>
	/// Each constant is a newline plus the spaces that match the template's indent for animation
	/// lines and clip lines.
	/// </summary>
	const string Indent1 = "\n                    ";
	const string Indent2 = "\n                            ";

	/// <summary>
	/// Does nothing with fewer than two files, since a single file loads directly, or when any
	/// listed file is missing on disk. Otherwise the .dae is written with FileMode.Create,
	/// converted to the package path and deleted, and the output is released from ColladaManager.
	/// </summary>
	[Verb]
	public void Bake()
	{
		if (Filenames.Count <= 1)
		{
			return;
		}
		foreach (var filename in Filenames)
		{
			if (File.Exists(GameApplication.GetAbsolutePath(filename)) == false)
			{
				return;
			}
		}
		// Replace changes every '.bdae' in the path, not only the extension.
		string input = AnimationPackageFilename.Replace(".bdae", ".dae");
		string output = AnimationPackageFilename;
		string animationPackageContent =
			"<?xml version='1.0' encoding='ISO-8859-1' ?>\r\n" +
			"<COLLADA>\r\n" +
			"    <extra>\r\n" +
			"        <library_animation_packages>\r\n" +
			"            <animation_package id='default-package' reference='' root_bone_uid=''>\r\n" +
			"                <animations>\r\n" +
			"                    " + GetAnimations() + "\r\n" +
			"                </animations>\r\n" +
			"                <dictionaries>\r\n" +
			"                    <dictionary id='default' current='1'>\r\n" +
			"                        <clips id='Clips'>\r\n" +
			"                            " + GetClips() + "\r\n" +
			"                        </clips>\r\n" +
			"                    </dictionary>\r\n" +
			"                </dictionaries>\r\n" +
			"                <weight_tables />\r\n" +
			"                <parametric_controllers />\r\n" +
			"                <linked_nodes />\r\n" +
			"                <animation_graphs />\r\n" +
			"            </animation_package>\r\n" +
			"        </library_animation_packages>\r\n" +
			"    </extra>\r\n" +
			"</COLLADA>";

		string directory = System.IO.Path.GetDirectoryName(input);
		if (Directory.Exists(directory) == false)
		{
			Directory.CreateDirectory(directory);
		}
		using (StreamWriter outfile = new StreamWriter(FileExtensions.FileStream(input, FileMode.Create)))
		{
			outfile.Write(animationPackageContent);
		}
		ConvertDAE(input, output);
		File.Delete(input);

		World.GetApplicationSystem<ColladaManager>().ReleaseDatabase(output);
	}

	void ConvertDAE(string inputPath, string outputPath)
	{
    }

	/// <summary>
	/// Passes the game object's native handle rather than the component's, and replaces '#' with
	/// '_' in a non-null uid.
	/// </summary>
	void BindAnimationToNode(IntPtr animatorNode, bool isAnimPackage, string uid = null)
	{
		if(uid!= null)
        {
			uid = uid.Replace("#", "_");
        }
		
		BindAnimationToNode_private(((INativeReference)GameObject).Self, animatorNode, isAnimPackage, uid);
	}

	/// <summary>
	/// Throws ArgumentNullException for null or empty input and returns toPath unchanged when the
	/// URI schemes differ. The result is unescaped, so %20 becomes a space, and for file URIs the
	/// separator is swapped through MorePath. For example, C:/a/pkg.bdae to C:/a/anims/walk.bdae
	/// gives anims/walk.bdae before that swap.
	/// </summary>
	static string MakeRelativePath(string fromPath, string toPath)
	{
		if (string.IsNullOrEmpty(fromPath))
		{
			throw new ArgumentNullException("fromPath");
		}

		if (string.IsNullOrEmpty(toPath))
		{
			throw new ArgumentNullException("toPath");
		}

		Uri fromUri = new Uri(fromPath);
		Uri toUri = new Uri(toPath);

		if (fromUri.Scheme != toUri.Scheme)
		{
			return toPath;
		}

		string relativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());

		if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
		{
			relativePath = relativePath.Replace(
				MorePath.AltDirectorySeparatorCharProperty(),
				MorePath.DirectorySeparatorCharProperty()
			);
		}

		return relativePath;
	}

	/// <summary>
	/// Sets TimeScale to 0, after which Play positions the clip by writing TimeMS directly.
	/// </summary>
	void ICinematicPlayable.BeginPlay()
	{
		TimeScale = 0;
	}

	/// <summary>
	/// relativeTime is in seconds, so 1.5 becomes a TimeMS of 1500.
	/// </summary>
	void ICinematicPlayable.Play(float absoluteTime, float relativeTime)
	{
		if(animCullerComp == null && AnimationCullerComponent.AnimationCullerEnabled)
		{
			var cullerComp = GameObject.GetComponent<AnimationCullerComponent>();
			if(cullerComp == null)
			{
				animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();
			}
		}
		TimeMS = relativeTime * 1000;
	}

	/// <summary>
	/// Removes only the culler this component added, and TimeScale stays at the 0 that BeginPlay
	/// set.
	/// </summary>
	void ICinematicPlayable.EndPlay()
	{
		if (animCullerComp != null)
		{
			GameObject.RemoveComponent(animCullerComp);
			animCullerComp = null;
		}
	}

	public enum InterpolationModeType
	{
		Default = 0,
		Step = 1,
		Linear = 2,
		KeySnap = 3,
	}
}
}
