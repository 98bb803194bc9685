namespace Ixtarex.Templates
{
    /// <summary>
    /// An aggregate class for all the applying (pruning) options.
    /// </summary>
    public struct PruningOptions
    {
        /// <summary>
        /// Returns true to let the pending prune action go ahead for the child named childName
        /// under instance.
        /// </summary>
        public delegate bool ApplyNodeFunction(ITemplatable instance, ITemplatable child, string childName);

        /// <summary>
        /// Proxy object with which to validate the nodes 
        /// that are not rooted (defined in a template) 
        /// and that are marked to be deleted (see <see cref="ApplyOptions" />).
        /// </summary>
        public ApplyNodeFunction DeleteUnrootedNodes;
        /// <summary>
        /// Proxy object with which to validate the nodes 
        /// that are independent regarding their template 
        /// (marked not to be specific to that template, exist on their own) 
        /// and that are marked to be deleted (see <see cref="ApplyOptions" />).
        /// </summary>
        public ApplyNodeFunction UnbindTemplate;
        /// <summary>
        /// Proxy object with which to validate the deleted 
        /// nodes that are not templated at all 
        /// and that are marked to be deleted (see <see cref="ApplyOptions" />).
        /// </summary>
        public ApplyNodeFunction DeleteUntemplatedNodes;
        /// <summary>
        /// Options to determine if the nodes that do not have templates should be created 
        /// and if the templates that are independent should be deleted.
        /// </summary>
        public ApplyOptions ApplyOptions;

        /// <summary>
        /// Create an instance of the class with options to apply the templates.
        /// </summary>
        /// <param name="applyOptions">Options to determine if the nodes that do not have templates should be created and if the templates that are independent should be deleted.</param>
        /// <param name="deleteUnrootedNodes">Proxy object with which to validate the nodes that are not rooted (defined in a template) and that are marked to be deleted (see <see cref="ApplyOptions" />).</param>
        /// <param name="unbindTemplate">Proxy object with which to validate the nodes  that are independent regarding their template (marked not to be specific to that template, exist on their own) and that are marked to be deleted (see <see cref="ApplyOptions" />).</param>
        /// <param name="deleteUntemplatedNodes">Proxy object with which to validate the deleted nodes that are not templated at all and that are marked to be deleted (see <see cref="ApplyOptions" />).</param>
        public PruningOptions( ApplyOptions applyOptions, ApplyNodeFunction deleteUnrootedNodes = null, ApplyNodeFunction unbindTemplate = null, ApplyNodeFunction deleteUntemplatedNodes = null)
        {
            // A null delegate means the matching action is applied without asking.
            DeleteUnrootedNodes = deleteUnrootedNodes;
            UnbindTemplate = unbindTemplate;
            DeleteUntemplatedNodes = deleteUntemplatedNodes;
            ApplyOptions = applyOptions;
        }
    }
}
