/*
 * Status codes: OK, an undefined function, or a wrong parameter count.
 */
namespace Ixtarex.Sequences
{
    public enum FunctionStatus
    {
        OK,
        UndefinedFunction,
        WrongParameterCount
    }}
