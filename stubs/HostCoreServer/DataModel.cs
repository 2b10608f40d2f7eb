// Stand-in for the torneTec HostCoreServer data model: consistent trees, which hold a module's values, and the
// working view over them, which runs the plugin's actions. Only what the DS1768 plugin and its example host use.
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.HostCoreServer.DataModelActions;
using torneTec.HostCoreServer.HWSystem.Plugin;

namespace torneTec.HostCoreServer {

    /// <summary>
    /// A node or value of a consistent tree.
    /// </summary>
    public interface IConsistentElement {
        /// <summary>
        /// The element's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The node that holds the element.
        /// </summary>
        IConsistentNode Parent { get; }

        /// <summary>
        /// The root of the element's tree.
        /// </summary>
        IConsistentNode Root { get; }
    }

    /// <summary>
    /// A node of a consistent tree; paths are '\'-separated and relative to the node.
    /// </summary>
    public interface IConsistentNode : IConsistentElement, IEnumerable<IConsistentElement> {
        /// <summary>
        /// The value at the path, or null.
        /// </summary>
        IConsistentValue GetValue(string path);

        /// <summary>
        /// Finds the value at the path.
        /// </summary>
        bool TryGetValue(string path, out IConsistentValue value);
    }

    /// <summary>
    /// A value of a consistent tree.
    /// </summary>
    public interface IConsistentValue : IConsistentElement {
        /// <summary>
        /// The value.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Whether the value may not be edited.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// The range the value must lie in, or null.
        /// </summary>
        MinMaxDoubleRange Range { get; set; }

        /// <summary>
        /// The items the value may take, if it is a choice.
        /// </summary>
        string[] Items { get; }
    }

    /// <summary>
    /// A value whose read-only flag can be forced.
    /// </summary>
    public interface ICoreValue {
        /// <summary>
        /// Keeps the value read-only while forced.
        /// </summary>
        void ForceReadOnlyFlag(bool force);
    }

    /// <summary>
    /// A node or value of a consistent tree as the host holds it.
    /// </summary>
    public abstract class ConsistentElement : IConsistentElement {
        /// <summary>
        /// Creates an element of the given name.
        /// </summary>
        protected ConsistentElement(string name) {
            Name = name;
        }

        /// <summary>
        /// The element's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The node that holds the element.
        /// </summary>
        public IConsistentNode Parent { get; internal set; }

        /// <summary>
        /// The root of the element's tree.
        /// </summary>
        public IConsistentNode Root {
            get {
                return Parent?.Root ?? this as IConsistentNode;
            }
        }
    }

    /// <summary>
    /// A node of a consistent tree.
    /// </summary>
    public class ConsistentNode : ConsistentElement, IConsistentNode {
        private readonly List<ConsistentElement> children = new List<ConsistentElement>();

        /// <summary>
        /// Creates an empty node of the given name.
        /// </summary>
        public ConsistentNode(string name) : base(name) {
        }

        /// <summary>
        /// Adds the element below this node and returns it.
        /// </summary>
        public T Add<T>(T element) where T : ConsistentElement {
            element.Parent = this;
            children.Add(element);
            return element;
        }

        /// <summary>
        /// The child node of the given name, created if missing.
        /// </summary>
        public ConsistentNode GetOrAddNode(string name) {
            return children.Find(child => child.Name == name) as ConsistentNode ?? Add(new ConsistentNode(name));
        }

        /// <summary>
        /// The value at the path, or null.
        /// </summary>
        public IConsistentValue GetValue(string path) {
            ConsistentElement element = this;
            foreach (string name in path.Split('\\')) {
                element = (element as ConsistentNode)?.children.Find(child => child.Name == name);
            }
            return element as IConsistentValue;
        }

        /// <summary>
        /// Finds the value at the path.
        /// </summary>
        public bool TryGetValue(string path, out IConsistentValue value) {
            value = GetValue(path);
            return value != null;
        }

        /// <summary>
        /// The node's children.
        /// </summary>
        public IEnumerator<IConsistentElement> GetEnumerator() {
            return children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A value of a consistent tree.
    /// </summary>
    public class ConsistentValue : ConsistentElement, IConsistentValue, ICoreValue {
        private bool readOnly;
        private bool forcedReadOnly;

        /// <summary>
        /// Creates a value of the given name.
        /// </summary>
        public ConsistentValue(string name, object value) : base(name) {
            Value = value;
        }

        /// <summary>
        /// The plugin's definition of the value: its modifier, address and actions.
        /// </summary>
        internal ParameterDefinition Definition { get; set; }

        /// <summary>
        /// The value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Whether the value may not be edited.
        /// </summary>
        public bool ReadOnly {
            get {
                return readOnly || forcedReadOnly;
            }
            set {
                readOnly = value;
            }
        }

        /// <summary>
        /// The range the value must lie in, or null.
        /// </summary>
        public MinMaxDoubleRange Range { get; set; }

        /// <summary>
        /// The items the value may take, if it is a choice.
        /// </summary>
        public string[] Items {
            get {
                return Definition?.Items;
            }
        }

        /// <summary>
        /// Keeps the value read-only while forced.
        /// </summary>
        public void ForceReadOnlyFlag(bool force) {
            forcedReadOnly = force;
        }
    }

    /// <summary>
    /// A range from a minimum to a maximum.
    /// </summary>
    public class MinMaxDoubleRange {
        private readonly double min;
        private readonly double max;
        private readonly bool includeMin;
        private readonly bool includeMax;

        /// <summary>
        /// Creates the range; the last flag is not used by this stand-in.
        /// </summary>
        public MinMaxDoubleRange(double min, double max, bool includeMin, bool includeMax, bool flag) {
            this.min = min;
            this.max = max;
            this.includeMin = includeMin;
            this.includeMax = includeMax;
        }

        /// <summary>
        /// Whether the value lies in the range.
        /// </summary>
        public bool Contains(double value) {
            return (includeMin ? value >= min : value > min) && (includeMax ? value <= max : value < max);
        }

        /// <summary>
        /// The range as text.
        /// </summary>
        public override string ToString() {
            return (includeMin ? "[" : "(") + min + " .. " + max + (includeMax ? "]" : ")");
        }
    }

    /// <summary>
    /// A node or value of a working view.
    /// </summary>
    public interface IWorkingElement {
        /// <summary>
        /// The element's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The consistent element the working element stands for.
        /// </summary>
        IConsistentElement ConsistentElement { get; }

        /// <summary>
        /// The node that holds the element.
        /// </summary>
        IWorkingNode Parent { get; }

        /// <summary>
        /// The root of the element's view; the element itself when it stands in no view.
        /// </summary>
        IWorkingElement Root { get; }
    }

    /// <summary>
    /// A node of a working view; paths are '\'-separated and relative to the node.
    /// </summary>
    public interface IWorkingNode : IWorkingElement, IEnumerable<IWorkingElement> {
        /// <summary>
        /// The value at the path, or null.
        /// </summary>
        IWorkingValue GetValue(string path);

        /// <summary>
        /// Finds the node at the path.
        /// </summary>
        bool TryGetNode(string path, out IWorkingNode node);
    }

    /// <summary>
    /// A value of a working view: it reads and writes its consistent value.
    /// </summary>
    public interface IWorkingValue : IWorkingElement {
        /// <summary>
        /// The value; setting it runs its Any actions.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Whether the value may not be edited.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// The range the value must lie in, or null.
        /// </summary>
        MinMaxDoubleRange Range { get; set; }

        /// <summary>
        /// Whether the last check found the value outside its range.
        /// </summary>
        bool Invalid { get; }

        /// <summary>
        /// Marks the value invalid when it lies outside its range.
        /// </summary>
        void Check();
    }

    /// <summary>
    /// A node or value of a working view as the host holds it.
    /// </summary>
    public abstract class WorkingElement : IWorkingElement {
        /// <summary>
        /// Creates the working element of a consistent element.
        /// </summary>
        protected WorkingElement(IConsistentElement consistentElement, IWorkingNode parent) {
            ConsistentElement = consistentElement;
            Parent = parent;
        }

        /// <summary>
        /// The element's name.
        /// </summary>
        public string Name {
            get {
                return ConsistentElement.Name;
            }
        }

        /// <summary>
        /// The consistent element the working element stands for.
        /// </summary>
        public IConsistentElement ConsistentElement { get; }

        /// <summary>
        /// The node that holds the element.
        /// </summary>
        public IWorkingNode Parent { get; }

        /// <summary>
        /// The root of the element's view; the element itself when it stands in no view.
        /// </summary>
        public IWorkingElement Root {
            get {
                return Parent?.Root ?? this;
            }
        }
    }

    /// <summary>
    /// A node of a working view.
    /// </summary>
    public class WorkingNode : WorkingElement, IWorkingNode {
        private readonly List<IWorkingElement> children = new List<IWorkingElement>();

        /// <summary>
        /// Opens the working view of a consistent tree: builds it, then runs each value's Getter actions.
        /// </summary>
        public WorkingNode(IConsistentNode consistentNode) : this(consistentNode, null) {
            RunGetterActions(this);
        }

        private WorkingNode(IConsistentNode consistentNode, IWorkingNode parent) : base(consistentNode, parent) {
            foreach (IConsistentElement child in consistentNode) {
                children.Add(child is IConsistentNode node ? new WorkingNode(node, this) : new WorkingValue((IConsistentValue)child, this));
            }
        }

        private static void RunGetterActions(IWorkingNode node) {
            foreach (IWorkingElement element in node) {
                if (element is WorkingValue value) {
                    value.RunActions(ActionTarget.Getter);
                }
                else {
                    RunGetterActions((IWorkingNode)element);
                }
            }
        }

        /// <summary>
        /// The value at the path, or null.
        /// </summary>
        public IWorkingValue GetValue(string path) {
            return Find(path) as IWorkingValue;
        }

        /// <summary>
        /// Finds the node at the path.
        /// </summary>
        public bool TryGetNode(string path, out IWorkingNode node) {
            node = Find(path) as IWorkingNode;
            return node != null;
        }

        private IWorkingElement Find(string path) {
            IWorkingElement element = this;
            foreach (string name in path.Split('\\')) {
                element = (element as WorkingNode)?.children.Find(child => child.Name == name);
            }
            return element;
        }

        /// <summary>
        /// The node's children.
        /// </summary>
        public IEnumerator<IWorkingElement> GetEnumerator() {
            return children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A value of a working view; its own read-only flag and range start from its consistent value's.
    /// </summary>
    public class WorkingValue : WorkingElement, IWorkingValue {
        /// <summary>
        /// Creates the working value of a consistent value; without a parent it stands in no view (transfer mode).
        /// </summary>
        public WorkingValue(IConsistentValue consistentValue, IWorkingNode parent) : base(consistentValue, parent) {
            ReadOnly = consistentValue.ReadOnly;
            Range = consistentValue.Range;
        }

        /// <summary>
        /// The value; setting it writes the consistent value and runs its Any actions.
        /// </summary>
        public object Value {
            get {
                return ((IConsistentValue)ConsistentElement).Value;
            }
            set {
                ((IConsistentValue)ConsistentElement).Value = value;
                RunActions(ActionTarget.Any);
            }
        }

        /// <summary>
        /// Whether the value may not be edited.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// The range the value must lie in, or null.
        /// </summary>
        public MinMaxDoubleRange Range { get; set; }

        /// <summary>
        /// Whether the last check found the value outside its range.
        /// </summary>
        public bool Invalid { get; private set; }

        /// <summary>
        /// Marks the value invalid when it lies outside its range.
        /// </summary>
        public void Check() {
            Invalid = Range != null && !Range.Contains(Convert.ToDouble(Value));
        }

        internal void RunActions(ActionTarget target) {
            (ConsistentElement as ConsistentValue)?.Definition?.RunActions(this, target);
        }
    }
}
