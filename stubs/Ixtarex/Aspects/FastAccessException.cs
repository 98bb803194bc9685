// Stand-in for the Ixtarex FastAccess exception (code weaver absent).
using System;

namespace Ixtarex.Aspects
{
	public class FastAccessException : Exception
	{
		public int Token { get; }
		public FastAccessException(int token) : base($"Unknown FastAccess token 0x{token:X8}") { Token = token; }
	}
}
