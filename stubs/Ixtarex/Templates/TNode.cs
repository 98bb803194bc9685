// Stand-in for the Ixtarex engine's template tree node (engine library absent).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Templates
{
    public delegate void TNodeReferenceChangedHandler(TNode oldReference, TNode newReference);

    public abstract class TNode : IEnumerable<TNode>
    {
        private List<TNode> nodes = new List<TNode>();
        private Dictionary<string, object> annotations;
        private TNode declaredBase;

        public TName Name { get; set; }
        public TNode Parent { get; private set; }
        public string SourceName { get; set; }

        public TNode Base => declaredBase;

        public TNode DeclaredBase
        {
            get { return declaredBase; }
            set
            {
                if (declaredBase == value)
                    return;
                var old = declaredBase;
                declaredBase = value;
                BaseChanged?.Invoke(old, value);
            }
        }

        public event TNodeReferenceChangedHandler BaseChanged;
        public event TNodeReferenceChangedHandler ReferenceChanged;

        public bool IsRoot => Parent == null;

        public TNode Root
        {
            get
            {
                var node = this;
                while (node.Parent != null)
                    node = node.Parent;
                return node;
            }
        }

        public string Path => IsRoot ? "" : Parent.Path + Name.ToString(true, false);

        public IEnumerable<TNode> Nodes() => nodes;

        public TNode Node(TName name)
        {
            for (var n = this; n != null; n = n.Base)
            {
                var found = n.nodes.FirstOrDefault(c => c.Name == name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public TNode Property(string name) => Node(TName.PropertyName(name));

        public TNode SetNode(TName name, TNode node)
        {
            var existing = nodes.FindIndex(c => c.Name == name);
            if (node == null)
            {
                if (existing >= 0)
                    nodes[existing].RemoveSelf();
                return null;
            }
            node.Parent?.nodes.Remove(node);
            node.Name = name;
            node.Parent = this;
            if (existing >= 0)
            {
                nodes[existing].Parent = null;
                nodes[existing] = node;
            }
            else
                nodes.Add(node);
            return node;
        }

        public void RemoveSelf()
        {
            Parent?.nodes.Remove(this);
            Parent = null;
        }

        public IEnumerable<TNode> BasesAndSelf()
        {
            for (var n = this; n != null; n = n.Base)
                yield return n;
        }

        public TNode LastBase() => BasesAndSelf().Last();

        // The nearest node, this one or an ancestor, that declares a base.
        public TNode DeclaringBase()
        {
            for (var n = this; n != null; n = n.Parent)
                if (n.declaredBase != null)
                    return n;
            return null;
        }

        public HashSet<TName> ExtendedNodeNames()
        {
            return new HashSet<TName>(BasesAndSelf().SelectMany(n => n.nodes).Select(n => n.Name));
        }

        public bool HasAnnotation(string key) => annotations != null && annotations.ContainsKey(key);

        public object GetAnnotation(string key) => annotations != null && annotations.TryGetValue(key, out var value) ? value : null;

        public void SetAnnotation(string key, object value) => (annotations ??= new Dictionary<string, object>())[key] = value;

        public TNode Copy()
        {
            var copy = (TNode)MemberwiseClone();
            copy.Parent = null;
            copy.BaseChanged = null;
            copy.ReferenceChanged = null;
            copy.annotations = annotations == null ? null : new Dictionary<string, object>(annotations);
            copy.nodes = new List<TNode>();
            foreach (var node in nodes)
                copy.SetNode(node.Name, node.Copy());
            return copy;
        }

        // Copies the nodes of other over this one; containers present on both sides merge.
        public void MergeWith(TNode other)
        {
            if (other == null)
                return;
            foreach (var node in other.nodes.ToList())
            {
                var mine = nodes.FirstOrDefault(c => c.Name == node.Name);
                if (mine != null && !(mine is TValue) && mine.GetType() == node.GetType())
                    mine.MergeWith(node);
                else
                    SetNode(node.Name, node.Copy());
            }
        }

        public T GetValue<T>(T defaultValue)
        {
            var value = TemplateActivator.CreateInstance(this, typeof(T), null);
            return value is T t ? t : defaultValue;
        }

        protected internal void OnReferenceChanged(TNode oldReference, TNode newReference)
        {
            ReferenceChanged?.Invoke(oldReference, newReference);
        }

        public IEnumerator<TNode> GetEnumerator() => nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => Name.ToString();
    }

    public class TArray : TNode
    {
    }

    public class TValue : TNode
    {
        public TValue() { }
        public TValue(object value) { Value = value; }

        public object Value { get; set; }

        public override string ToString() => Name + "=" + Value;
    }
}
