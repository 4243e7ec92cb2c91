/*
 * Keeps a list of components, each holding a state and an optional action, and raises one
 * checker-level Changed event whenever any component's state changes. Components are added first;
 * StartProcessing then runs each action on the thread pool and passes it the component itself, so
 * the action can report its outcome through ChangeState. The list is locked for every read and
 * write, and readers get snapshot copies, so enumerating is not disturbed by concurrent additions.
 * After Dispose, component changes are no longer forwarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LoadingStatus.Checker
{
    /// <summary>
    /// Набор компонентов проверки статуса загрузки.
    /// </summary>
    public interface IComponentChecker<T>
    {
        event Action<IComponentChecker<T>> Changed;
        IEnumerable<T> ComponentStates { get; }
        IEnumerable<IComponentDefinition<T>> GetComponentDefinitions();
        void AddComponentDefinition(IComponentDefinition<T> definition);
        void StartProcessing();
    }

    /// <summary>
    /// Компонент проверки: состояние и действие, которое его проверяет.
    /// </summary>
    public interface IComponentDefinition<T>
    {
        event Action<IComponentDefinition<T>> Changed;
        T State { get; }
        Action<IComponentDefinition<T>> Action { get; }
        void ChangeState(T state);
    }

    public class ComponentDefinition<T> : IComponentDefinition<T>
    {
        public ComponentDefinition(T state, Action<IComponentDefinition<T>> action = null)
        {
            State = state;
            Action = action;
        }

        public event Action<IComponentDefinition<T>> Changed;
        public T State { get; private set; }
        public Action<IComponentDefinition<T>> Action { get; }

        public void ChangeState(T state)
        {
            State = state;
            Changed?.Invoke(this);
        }
    }

    public class ComponentChecker<T> : IComponentChecker<T>, IDisposable
    {
        private readonly List<IComponentDefinition<T>> definitions = new List<IComponentDefinition<T>>();
        private bool isDisposed;

        public event Action<IComponentChecker<T>> Changed;

        public IEnumerable<T> ComponentStates
        {
            // ToList runs inside the lock and takes a snapshot; a lazy Select would be evaluated
            // only after the lock has been released.
            get { lock (definitions) return definitions.Select(d => d.State).ToList(); }
        }

        public IEnumerable<IComponentDefinition<T>> GetComponentDefinitions()
        {
            lock (definitions) return definitions.ToList();
        }

        public void AddComponentDefinition(IComponentDefinition<T> definition)
        {
            lock (definitions) definitions.Add(definition);
            // Subscribing happens outside the lock. A definition added twice is listed twice and
            // subscribed twice, so each of its changes raises Changed twice.
            definition.Changed += DefinitionChanged;
        }

        /// <summary>Запускает действие каждого компонента в своей задаче.</summary>
        public void StartProcessing()
        {
            // Works on a snapshot, so definitions added after this call are not started. Each
            // action runs on its own Task, and nothing here waits for it or observes its
            // exceptions.
            foreach (var definition in GetComponentDefinitions().Where(d => d.Action != null))
                Task.Run(() => definition.Action(definition));
        }

        private void DefinitionChanged(IComponentDefinition<T> definition)
        {
            if (!isDisposed)
                Changed?.Invoke(this);
        }

        public void Dispose()
        {
            isDisposed = true;
            foreach (var definition in GetComponentDefinitions())
                definition.Changed -= DefinitionChanged;
        }
    }
}
