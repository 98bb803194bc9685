/*
 * Wraps another template error handler and, when LogException is true, reports each template error
 * to Firebase Crashlytics before passing it on. Every callback builds a descriptive exception,
 * throws it and catches it at once, so the recorded exception carries a stack trace. It then
 * forwards the original arguments to ErrorHandler whether or not anything was logged. ErrorHandler
 * has to be set before the template system calls any callback, because every method uses it
 * unconditionally.
 */
using System;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Firebase
{
    /// <summary>
    /// This implementation of <see cref="T:Ixtarex.Templates.ITemplateErrorHandler" /> wraps an existing instance and allows for control over whether to log crash when template exceptions occur.
    /// </summary>
    public class CrashlyticsErrorHandler : ITemplateErrorHandler
    {

        /// <summary>
        /// This property determines whether to log crash or not.
        /// </summary>
        public bool LogException { get; set; } = false;

        /// <summary>
        /// The template error handler to forward error handling to.
        /// </summary>
        /// <value>The error handler.</value>
        public ITemplateErrorHandler ErrorHandler { get; set; }

        void ITemplateErrorHandler.OnNodeTypeNotFound(TNode node)
        {
            if (LogException)
            {
                try {
                    // The message starts from the node's path. For TObject nodes it adds the
                    // extended type when there is one, then the source name, qualified by the
                    // root's source name unless the node is itself the root, e.g. "Template node
                    // type is unresolvable: a/b (Base) [child in main]".
                    string text = "Template node type is unresolvable: " + node.Path;
                    if (node is TObject)
                    {
                        string extendedType = (node as TObject).ExtendedType;
                        if (extendedType != null)
                            text = text + " (" + extendedType + ")";
                        if (node.IsRoot)
                        {
                            text = text + " [" + node.SourceName + "]";
                        }
                        else
                        {
                            // A missing Root adds nothing through the null-conditional, so the
                            // text ends in " in ]".
                            text = text + " [" + node.SourceName + " in " + node.Root?.SourceName + "]";
                        }
                    }
                    // Throwing here, rather than only constructing the exception, lets the catch
                    // below hand Crashlytics an exception with a populated stack trace.
                    throw new TemplateException(text);
                }
                catch (Exception e)
                {
                    FirebaseCrashlytics.Instance.RecordException(e);
                }
            }
            // Runs even when LogException is false, so the wrapped handler behaves as it would
            // alone; with logging on, it runs after the record is made.
            ErrorHandler.OnNodeTypeNotFound(node);
        }

        void ITemplateErrorHandler.OnPropertyNotFound(object instance, TName name)
        {
            if (LogException)
            {
                try{
                    // The instance's ToString is the base description. Templatable instances get
                    // their template's source appended in the same root and non-root form as node
                    // errors; a null Template appends empty text.
                    string src = instance.ToString();
                    if (instance is ITemplatable)
                    {
                        if ((instance as ITemplatable).IsTemplateRoot())
                        {
                            src = src + " [" + (instance as ITemplatable).Template?.SourceName + "]";
                        }
                        else
                        {
                            src = src + " [" + (instance as ITemplatable).Template?.SourceName + " in " + (instance as ITemplatable).Template?.Root?.SourceName + "]";
                        }
                    }
                    throw new TemplateException($"Property '{name.Name}' not found. [{src}]");
                }
                catch (Exception e)
                {
                    FirebaseCrashlytics.Instance.RecordException(e);
                }
            }
            ErrorHandler.OnPropertyNotFound(instance, name);
        }
        
        TObject ITemplateErrorHandler.OnTemplateFileNotFound(string fileName)
        {
            if (LogException)
            {
                try {
                    // Reported as a FileNotFoundException, while the other callbacks use
                    // TemplateException or AggregateException.
                    throw new System.IO.FileNotFoundException("Template file '" + fileName + "' not found.");
                }
                catch (Exception e)
                {
                    FirebaseCrashlytics.Instance.RecordException(e);
                }
            }
            // The wrapped handler's result is returned unchanged, so any fallback object comes
            // from it alone.
            return ErrorHandler.OnTemplateFileNotFound(fileName);
        }
        
        void ITemplateErrorHandler.OnReferenceNotFound(string referencePath)
        {
            if (LogException)
            {
                try {
                    throw new TemplateException($"Can't resolve reference '{referencePath}'. Object not found.");
                }
                catch (Exception e)
                {
                    FirebaseCrashlytics.Instance.RecordException(e);
                }
            }
            ErrorHandler.OnReferenceNotFound(referencePath);
        }

        void ITemplateErrorHandler.OnReferenceIgnored(object instance, TName name, string path, string referee)
        {
            if (LogException)
            {
                try {
                    // Only path and referee go into the message; instance and name are forwarded
                    // but not logged.
                    throw new TemplateException("Ignored reference : " + path + " with Target " + referee);
                }
                catch (Exception e)
                {
                    FirebaseCrashlytics.Instance.RecordException(e);
                }
            }
            ErrorHandler.OnReferenceIgnored(instance, name, path, referee);
        }

        void ITemplateErrorHandler.OnTemplateException(TObject tobject, string fileName, Exception e)
        {
            if (LogException)
            {
                try {
                    // The original exception becomes the inner exception, so the record shows both
                    // the file name and the cause; e itself is forwarded unwrapped.
                    throw new AggregateException("Template " + fileName + " generated an exception: ", e);
                }
                catch (Exception ex)
                {
                    FirebaseCrashlytics.Instance.RecordException(ex);
                }
            }
            ErrorHandler.OnTemplateException(tobject, fileName, e);
        }
    }
}
