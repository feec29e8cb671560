/*
 * Detaches event handlers by reflection, typically when an object is disposed or a view stops
 * listening. Two kinds of storage are handled: the hidden delegate field behind a field-like event
 * (on the object's class and all its base classes, public or not), and the EventHandlerList of a
 * Component or Control. RemoveAllEventHandlers clears every handler of an object's events;
 * RemoveAllEventHandlersdSubscribedBySubscriber removes only the handlers whose target is the
 * given subscriber, including lambdas written in the subscriber's own methods. Events with
 * hand-written add/remove accessors keep their handlers, since their storage is unknown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GenLib.Utils
{
    public static class EventHelper
    {
        const BindingFlags DeclaredInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Removes every handler from every event of target. A null target does nothing.
        /// </summary>
        public static void RemoveAllEventHandlers(object target)
        {
            if (target == null) return;

            foreach (FieldInfo field in GetEventBackingFields(target.GetType()))
            {
                if (field.GetValue(target) != null)
                {
                    field.SetValue(target, null);
                }
            }

            EventHandlerList list = GetComponentEventList(target);
            if (list != null)
            {
                foreach (KeyValuePair<object, Delegate> entry in ReadEventHandlerList(list))
                {
                    list.RemoveHandler(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Removes from source's events the handlers that belong to subscriber: methods called on
        /// subscriber, and lambdas or anonymous methods written in its methods that use its
        /// members. Other handlers stay.
        /// Does nothing when either argument is null.
        /// </summary>
        public static void RemoveAllEventHandlersdSubscribedBySubscriber(object source, object subscriber)
        {
            if (source == null || subscriber == null) return;

            foreach (FieldInfo field in GetEventBackingFields(source.GetType()))
            {
                var current = field.GetValue(source) as Delegate;
                if (current == null) continue;

                Delegate updated = current;
                foreach (Delegate d in current.GetInvocationList())
                {
                    if (BelongsTo(d, subscriber))
                    {
                        updated = Delegate.Remove(updated, d);
                    }
                }
                if (!ReferenceEquals(updated, current))
                {
                    field.SetValue(source, updated);
                }
            }

            EventHandlerList list = GetComponentEventList(source);
            if (list != null)
            {
                foreach (KeyValuePair<object, Delegate> entry in ReadEventHandlerList(list))
                {
                    foreach (Delegate d in entry.Value.GetInvocationList())
                    {
                        if (BelongsTo(d, subscriber))
                        {
                            list.RemoveHandler(entry.Key, d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The delegate fields that back field-like events: the compiler gives them the event's
        /// name (VB adds "Event").
        /// </summary>
        static List<FieldInfo> GetEventBackingFields(Type type)
        {
            var result = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (EventInfo ev in t.GetEvents(DeclaredInstance))
                {
                    FieldInfo field = t.GetField(ev.Name, DeclaredInstance) ?? t.GetField(ev.Name + "Event", DeclaredInstance);
                    if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        result.Add(field);
                    }
                }
            }
            return result;
        }

        static EventHandlerList GetComponentEventList(object target)
        {
            if (!(target is Component)) return null;
            PropertyInfo prop = typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic);
            return prop == null ? null : prop.GetValue(target, null) as EventHandlerList;
        }

        /// <summary>
        /// Reads the (key, handler) pairs of an EventHandlerList. Its layout is private and
        /// differs between runtimes, so it is found by shape: a chain of entries, each with an
        /// object key, a delegate and a link to the next entry of the same type; a delegate held
        /// directly by the list is the handler stored under a null key.
        /// </summary>
        static List<KeyValuePair<object, Delegate>> ReadEventHandlerList(EventHandlerList list)
        {
            var result = new List<KeyValuePair<object, Delegate>>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            foreach (FieldInfo f in list.GetType().GetFields(all))
            {
                if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    var d = f.GetValue(list) as Delegate;
                    if (d != null) result.Add(new KeyValuePair<object, Delegate>(null, d));
                    continue;
                }

                Type entryType = f.FieldType;
                if (entryType.IsValueType || !HasFieldOfOwnType(entryType)) continue;

                var seen = new HashSet<object>(ReferenceComparer.Instance);
                object entry = f.GetValue(list);
                while (entry != null && seen.Add(entry))
                {
                    object key = null, next = null;
                    Delegate handler = null;
                    foreach (FieldInfo ef in entry.GetType().GetFields(all))
                    {
                        if (typeof(Delegate).IsAssignableFrom(ef.FieldType)) handler = ef.GetValue(entry) as Delegate;
                        else if (ef.FieldType == entryType) next = ef.GetValue(entry);
                        else if (ef.FieldType == typeof(object)) key = ef.GetValue(entry);
                    }
                    if (handler != null) result.Add(new KeyValuePair<object, Delegate>(key, handler));
                    entry = next;
                }
            }
            return result;
        }

        static bool HasFieldOfOwnType(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == t) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the delegate calls a method on subscriber, or is a lambda / anonymous method
        /// written in subscriber's own code: its compiler-made closure holds subscriber as "this"
        /// (directly or through an enclosing closure). A closure that merely holds subscriber in a
        /// captured local variable belongs to other code and does not count.
        /// </summary>
        static bool BelongsTo(Delegate d, object subscriber)
        {
            object target = d.Target;
            if (target == null) return false;
            if (ReferenceEquals(target, subscriber)) return true;
            return ClosureOwnedBy(target, subscriber, 4);
        }

        static bool ClosureOwnedBy(object closure, object subscriber, int depth)
        {
            Type t = closure.GetType();
            if (depth <= 0 || !t.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType.IsValueType) continue;
                bool isThis = f.Name.EndsWith("__this", StringComparison.Ordinal) || f.Name == "$VB$Me";
                bool isOuterClosure = f.FieldType.IsDefined(typeof(CompilerGeneratedAttribute), false);
                if (!isThis && !isOuterClosure) continue;

                object value = f.GetValue(closure);
                if (value == null) continue;
                if (isThis && ReferenceEquals(value, subscriber)) return true;
                if (isOuterClosure && ClosureOwnedBy(value, subscriber, depth - 1)) return true;
            }
            return false;
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }
    }
}
