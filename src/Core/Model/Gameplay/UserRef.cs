/*
 * Holds a reference to a user-model object that can be set or read only by passing a
 * UserReadGuard. The guard is checked only for null, not for whether it is open. UserRef.Make is
 * shorthand for the constructor.
 */
using System;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay
{
    public static class UserRef
    {
        public static UserRef<T> Make<T>(UserReadGuard user, T reference) where T : class, IUpdatable<T>
        {
            return new UserRef<T>(user, reference);
        }
    }
    /// <summary>
    /// A default instance holds null, so IsNull is true until Set is called.
    /// </summary>
    public struct UserRef<T> where T : class, IUpdatable<T>
    {
        private T _reference;

        public UserRef(UserReadGuard user, T reference)
        {
            _reference = null;
            Set(user, reference);
        }

        public bool IsNull { get { return _reference == null; } }

        public void Set(UserReadGuard user, T reference)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            _reference = reference;
        }

        public T Get(UserReadGuard user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "User Context must be valid.");
            }
            return _reference;
        }

        public void Reset()
        {
            _reference = null;
        }

        /// <summary>
        /// Equals goes through object.Equals and so can use T's override, while == and != compare
        /// references only because T is constrained to class; the two can therefore disagree for
        /// equal but distinct objects.
        /// </summary>
        public bool Equals(UserRef<T> other)
        {
            return object.Equals(_reference, other._reference);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is UserRef<T> && Equals((UserRef<T>) obj);
        }

        public override int GetHashCode()
        {
            return _reference != null ? _reference.GetHashCode() : 0;
        }

        public static bool operator ==(UserRef<T> a, UserRef<T> b)
        {
            return (a._reference == b._reference);
        }

        public static bool operator !=(UserRef<T> a, UserRef<T> b)
        {
            return (a._reference != b._reference);
        }
    }
}
