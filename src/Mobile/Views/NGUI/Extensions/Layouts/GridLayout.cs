using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts
{
    /// <summary>
    /// Lays out the shown child widgets in rows of MaxPerLine, left to right and top to bottom,
    /// each cell as large as the largest child plus Gap.
    /// </summary>
    public class GridLayout : BaseLayout
    {
        [SerializeField]
        private int _maxPerLine = 1;

        public int MaxPerLine
        {
            get { return _maxPerLine; }
            set
            {
                if (_maxPerLine == value)
                {
                    return;
                }
                _maxPerLine = value;
                ResetValidated(false, UpdateType.None);
            }
        }

        protected override void RepositionChildren()
        {
            var children = new System.Collections.Generic.List<UIWidget>(GetChildren());
            var cell = Vector2.zero;
            foreach (var child in children)
            {
                cell.x = Mathf.Max(cell.x, child.width);
                cell.y = Mathf.Max(cell.y, child.height);
            }

            var perLine = Mathf.Max(1, _maxPerLine);
            for (var i = 0; i < children.Count; i++)
            {
                var column = i % perLine;
                var row = i / perLine;
                var child = children[i].transform;
                child.localPosition = new Vector3(column * (cell.x + Gap.x), -row * (cell.y + Gap.y), child.localPosition.z);
            }
            ChildrenCount = children.Count;
        }
    }
}
