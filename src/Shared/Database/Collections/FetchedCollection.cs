using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Extensions;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database
{
    /// <summary>
    /// The fetched rows of a query as a flat observable list: each section with a name gives a
    /// SectionInfo header row followed by its objects. After Subscribe, EntityUpdated messages
    /// about T keep it current, placing objects by Query.Evaluate and Query.Comparer.
    /// </summary>
    public class FetchedCollection<T> : ObservableCollection<object> where T : Entity
    {
        public enum Action { Add, Remove, Update, Move }

        public Query Query { get; }
        public Dictionary<long, T> FetchedObjects { get; set; } = new Dictionary<long, T>();
        public Dictionary<string, T> FetchedSyncEntities { get; set; } = new Dictionary<string, T>();
        public List<SectionInfo> Sections { get; set; } = new List<SectionInfo>();
        public Func<object, string> SectionNameCallback { get; set; }
        /// <summary>Keeps sections and their headers when they have no objects.</summary>
        public bool HasPermanentSections { get; set; }
        public bool IsUpdating { get; set; }

        public FetchedCollection(Query query)
        {
            Query = query;
        }

        public void Subscribe()
        {
            Messenger.Shared.Subscribe<EntityUpdated>(OnEntityUpdated);
        }

        public void Unsubscribe()
        {
            Messenger.Shared.Unsubscribe<EntityUpdated>(OnEntityUpdated);
        }

        void OnEntityUpdated(EntityUpdated message)
        {
            if (message.Entity is T)
                EntityUpdated(message);
        }

        public T FindByUid(string uid)
        {
            return uid == null ? null : FetchedSyncEntities.Get(uid);
        }

        /// <summary>The objects without section headers.</summary>
        public IEnumerable<object> GetObjects()
        {
            return Sections.SelectMany(o => o.Objects);
        }

        /// <summary>
        /// Indexes the objects and groups them into sections, a new one each time the section name
        /// changes, so the objects must come sorted by section.
        /// </summary>
        public virtual void ProcessResults(IEnumerable<T> objects)
        {
            FetchedObjects = new Dictionary<long, T>();
            FetchedSyncEntities = new Dictionary<string, T>();
            Sections = new List<SectionInfo>();
            SectionInfo section = null;
            foreach (var obj in objects)
            {
                Index(obj);
                var name = SectionNameCallback?.Invoke(obj);
                if (section == null || section.Name != name)
                    Sections.Add(section = new SectionInfo(name));
                section.Objects.Add(obj);
            }
            PopulateObservableCollection();
        }

        void Index(T obj)
        {
            FetchedObjects[obj.Id] = obj;
            if (obj is SyncEntity entity && entity.Uid != null)
                FetchedSyncEntities[entity.Uid] = obj;
        }

        IEnumerable<object> Rows()
        {
            foreach (var section in Sections)
            {
                if (section.Objects.Count == 0 && !HasPermanentSections)
                    continue;
                if (section.Name != null)
                    yield return section;
                foreach (var obj in section.Objects)
                    yield return obj;
            }
        }

        protected void PopulateObservableCollection()
        {
            Items.Clear();
            foreach (var row in Rows())
                Items.Add(row);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected bool ObjectAlreadyExists(T obj)
        {
            return FetchedObjects.ContainsKey(obj.Id);
        }

        /// <summary>
        /// Whether the object, with its current values, now belongs to another section or no longer
        /// sits in sorted order among its neighbours.
        /// </summary>
        protected bool ObjectHasMoved(object oldObject, object newObject)
        {
            var section = Sections.FirstOrDefault(o => o.Objects.Contains(oldObject));
            if (section == null || section.Name != SectionNameCallback?.Invoke(newObject))
                return true;
            var comparer = Query?.Comparer;
            if (comparer == null)
                return false;
            var index = section.Objects.IndexOf(oldObject);
            return (index > 0 && comparer.Compare(section.Objects[index - 1], newObject) > 0)
                || (index < section.Objects.Count - 1 && comparer.Compare(newObject, section.Objects[index + 1]) > 0);
        }

        /// <summary>
        /// An update is turned into an add or remove when the entity starts or stops matching the
        /// query. The shown object is found by Id, since the message carries another instance.
        /// </summary>
        protected virtual void EntityUpdated(EntityUpdated message)
        {
            var entity = (T)message.Entity;
            var old = GetObjects().FirstOrDefault(o => o is Entity e && e.Id == entity.Id);
            var matches = message.Type != ChangeType.Remove && (Query?.Evaluate(entity) ?? true);

            if (!matches)
            {
                FetchedObjects.Remove(entity.Id);
                if (entity is SyncEntity removed && removed.Uid != null)
                    FetchedSyncEntities.Remove(removed.Uid);
                if (old != null)
                    UpdateSections(Action.Remove, old, entity);
                return;
            }

            Index(entity);
            if (old == null)
                UpdateSections(Action.Add, null, entity);
            else if (ObjectHasMoved(old, entity))
                UpdateSections(Action.Move, old, entity);
            else
                UpdateSections(Action.Update, old, entity);
        }

        /// <summary>
        /// Applies one change to the sections and raises the matching collection changes.
        /// </summary>
        protected virtual void UpdateSections(Action action, object oldObject, object newObject)
        {
            var section = oldObject == null ? null : Sections.FirstOrDefault(o => o.Objects.Contains(oldObject));
            if (action == Action.Update && section != null)
            {
                section.Objects[section.Objects.IndexOf(oldObject)] = newObject;
                var index = IndexOfRow(oldObject);
                if (index >= 0)
                    SetItem(index, newObject);
                return;
            }
            if (action != Action.Add)
            {
                section?.Objects.Remove(oldObject);
                if (section != null && section.Objects.Count == 0 && !HasPermanentSections)
                    Sections.Remove(section);
            }
            if (action != Action.Remove)
                Insert(newObject);
            Reconcile(Rows().ToList());
        }

        void Insert(object obj)
        {
            var comparer = Query?.Comparer;
            var name = SectionNameCallback?.Invoke(obj);
            var section = Sections.FirstOrDefault(o => o.Name == name);
            if (section == null)
            {
                section = new SectionInfo(name);
                var at = comparer == null ? -1 : Sections.FindIndex(o => o.Objects.Count > 0 && comparer.Compare(obj, o.Objects[0]) < 0);
                Sections.Insert(at < 0 ? Sections.Count : at, section);
            }
            var index = comparer == null ? -1 : section.Objects.FindIndex(o => comparer.Compare(obj, o) < 0);
            section.Objects.Insert(index < 0 ? section.Objects.Count : index, obj);
        }

        int IndexOfRow(object row)
        {
            for (var i = 0; i < Count; i++)
                if (ReferenceEquals(this[i], row))
                    return i;
            return -1;
        }

        /// <summary>
        /// Brings the list to the given rows with removes, moves and inserts.
        /// </summary>
        void Reconcile(List<object> rows)
        {
            var keep = new HashSet<object>(rows, ReferenceEqualityComparer.Instance);
            for (var i = Count - 1; i >= 0; i--)
                if (!keep.Contains(this[i]))
                    RemoveItem(i);
            for (var i = 0; i < rows.Count; i++)
            {
                if (i < Count && ReferenceEquals(this[i], rows[i]))
                    continue;
                var from = IndexOfRow(rows[i]);
                if (from >= 0)
                    MoveItem(from, i);
                else
                    InsertItem(i, rows[i]);
            }
        }
    }
}
