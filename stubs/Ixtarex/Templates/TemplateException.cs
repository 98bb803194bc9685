// Stand-in for the Ixtarex engine's template exception (engine library absent).
using System;

namespace Ixtarex.Templates
{
    public class TemplateException : Exception
    {
        public TemplateException(string message) : base(message) { }
        public TemplateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
