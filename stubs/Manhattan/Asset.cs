// Stand-in for the Manhattan asset-manager SDK's assets and results (outside library absent).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Manhattan
{
	/// <summary>
	/// IsInstalled rereads the disk; an AssetSet is installed only while all member files exist,
	/// and an empty one always is.
	/// </summary>
	public class Asset
	{
		internal Asset(string name, string fileName, bool isMandatory, string installedFilePath)
		{
			Name = name;
			FileName = fileName;
			IsMandatory = isMandatory;
			InstalledFilePath = installedFilePath;
		}

		public string Name { get; }
		public string FileName { get; }
		public bool IsMandatory { get; }
		public string InstalledFilePath { get; }
		public ulong SizeInBytes { get; internal set; }
		public bool IsInstalled => File.Exists(InstalledFilePath);
	}

	public class AssetSet : ReadOnlyCollection<Asset>
	{
		internal AssetSet(IEnumerable<Asset> assets) : base(assets.ToList())
		{
		}

		public ulong SizeInBytes => this.Aggregate(0UL, (sum, a) => sum + a.SizeInBytes);
		public bool IsInstalled => this.All(a => a.IsInstalled);
	}

	public enum ResultCode
	{
		Ok,
		Pending,
		InitializationFailed,
		TocNotFound,
		TocInvalid,
		AssetNotFound,
		IOError
	}

	public class Result
	{
		internal static readonly Result Ok = new Result(ResultCode.Ok, "Ok");

		public Result(ResultCode code, string description)
		{
			Code = code;
			Description = description;
		}

		public ResultCode Code { get; }
		public string Description { get; }
		public Result InnerResult { get; }
		public bool IsSucceeded => Code == ResultCode.Ok;
	}
}
