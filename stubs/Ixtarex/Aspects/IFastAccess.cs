// Stand-in for the Ixtarex FastAccess interface implemented by woven code (code weaver absent).
namespace Ixtarex.Aspects
{
	public interface IFastAccess
	{
		void SetFastValue(int token, int level, object value);
		object GetFastValue(int token, int level);
	}
}
