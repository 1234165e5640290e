// Stand-in for the Kayako client's breadcrumb trail (KayakoRestApi.Utilities.Breadcrumb<T>): the
// last entries left, oldest first, one a line.
using System.Collections.Generic;

namespace KayakoRestApi.Utilities
{
    public class Breadcrumb<T>
    {
        private readonly Queue<T> _crumbs = new Queue<T>();
        private readonly int _capacity;

        public Breadcrumb(int capacity)
        {
            _capacity = capacity;
        }

        public void LeaveBreadcrumb(T crumb)
        {
            lock (_crumbs)
            {
                _crumbs.Enqueue(crumb);
                while (_crumbs.Count > _capacity)
                {
                    _crumbs.Dequeue();
                }
            }
        }

        public override string ToString()
        {
            lock (_crumbs)
            {
                return string.Join("\n", _crumbs);
            }
        }
    }
}
