/*
 * Extends the list box with optional word-wrapped items, moving of selected items, and routing of
 * selection-change notifications through an EventJoiner. With wrapping on, items are owner-drawn
 * at variable height, each measured against the current client width. A resize restarts a 300 ms
 * timer, and only when it expires are items refreshed so their heights are measured again.
 * Selection changes and RefreshItems both go through the same joiner, whose callback raises the
 * base SelectedIndexChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.Controls
{
    public class ListBoxEx : ListBox, IListControlEx
    {
        #region Fields

        /// <summary>
        /// Если значение истина, то размер текста будет переносится в несколько строчек.
        /// </summary>
        bool _textWrapped = false;
        /// <summary>
        /// Set once OnCreateControl has run; resizes before that do not start the refresh timer.
        /// </summary>
        bool _onCreateControlCalled = false;
        readonly Timer _tmrSizeChanged = new Timer() { Interval = 300 };
        /// <summary>
        /// True only while the timer's refresh runs, so a size change caused by that refresh does
        /// not restart the timer.
        /// </summary>
        bool _sizeChangedInitiatedRefreshItems = false;
        readonly EventJoiner _selectedIndexChangedEventJoiner;

        #endregion

        #region Constructors

        public ListBoxEx()
        {
            _tmrSizeChanged.Tick += _tmrSizeChanged_Tick;
            // The joiner's callback raises the base event, because the OnSelectedIndexChanged
            // override no longer raises it directly.
            _selectedIndexChangedEventJoiner = new EventJoiner(() => base.OnSelectedIndexChanged(EventArgs.Empty));
        }

        #endregion

        #region Events

        public event EventHandler<ItemTextEventArgs> ItemTextNeeded;

        #endregion

        #region Properties

        /// <summary>
        /// Если значение истина, то размер текста будет переносится в несколько строчек.
        /// </summary>
        [DefaultValue(false)]
        public bool TextWrapped
        {
            get => _textWrapped;
            set
            {
                _textWrapped = value;
                // Turning wrapping off leaves DrawMode as it is; the measuring and drawing
                // overrides then just defer to the base.
                if (value)
                {
                    DrawMode = DrawMode.OwnerDrawVariable;
                }
            }
        }

        /// <summary>
        /// Caps the measured height of a wrapped item before 5 pixels of padding are added; a
        /// measured 48 with a cap of 30 gives 35.
        /// </summary>
        [DefaultValue(null)]
        public int? MaxItemHeight { get; set; }

        public string DisplayMemberEx { get; set; }

        #endregion

        #region Methods

        public void RefreshItem(int index) => base.RefreshItem(index);

        /// <summary>
        /// Обновить коллекцию Items так, чтобы она соответствовала коллекции элементов.
        /// </summary>
        public void RefreshItems() => _selectedIndexChangedEventJoiner.Update(() => base.RefreshItems(), true);

        /// <summary>
        /// Перемещает элементы из SelectedIndices в указанном направлении.
        /// </summary>
        /// <param name="direction">Вверх / Вниз.</param>
        public IEnumerable<int> MoveSelectedItems(Direction direction)
        {
            // The selection is copied and cleared before items are shifted; if ShiftItems returns
            // no indices, the selection stays empty.
            var selectedIndices = this.SelectedIndices.Cast<int>().ToList();
            this.SelectedIndices.Clear();
            var indices = LoopHelper.ShiftItems(direction, selectedIndices, this.Items.Count, i => this.Items[i], (i, o) => this.Items[i] = o);
            if (indices.Any())
            {
                this.SelectedIndices.Clear();
                foreach (var index in indices)
                    this.SelectedIndices.Add(index);
            }
            return indices;
        }

        string GetItemTextByIndex(int index) => GetItemText(Items[index]);

        Size GetItemSizeByIndex(int index, Graphics g)
        {
            // Using the client width as the layout width makes text wrap at the control's edge;
            // fractions are truncated, so 120.7 by 31.9 becomes 120 by 31.
            SizeF size = g.MeasureString(GetItemTextByIndex(index), this.Font, this.ClientSize.Width);
            return new Size((int)size.Width, (int)size.Height);
        }

        #endregion

        #region Handlers

        void _tmrSizeChanged_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once per burst of resizes.
            _tmrSizeChanged.Stop();
            _sizeChangedInitiatedRefreshItems = true;
            this.RefreshItems();
            _sizeChangedInitiatedRefreshItems = false;
        }

        #endregion

        #region Override methods

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (this.TextWrapped)
            {
                var s = GetItemSizeByIndex(e.Index, e.Graphics);
                e.ItemWidth = s.Width;
                if (MaxItemHeight.HasValue)
                    e.ItemHeight = Math.Min(MaxItemHeight.Value, s.Height) + 5;
                else
                    e.ItemHeight = s.Height + 5;
            }
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (TextWrapped)
            {
                // Index is -1 when an empty list is drawn, so there is no item text to paint.
                if (e.Index >= 0)
                {
                    var foreColor = e.ForeColor;
                    var backColor = e.BackColor;
                    
                    e.Graphics.FillRectangle(new SolidBrush(backColor), e.Bounds);
                    e.Graphics.DrawString(GetItemTextByIndex(e.Index), this.Font, new SolidBrush(foreColor), e.Bounds);
                }
            }

            base.OnDrawItem(e);
        }

        protected virtual void OnItemTextNeeded(ItemTextEventArgs e)
        {
            this.ItemTextNeeded?.Invoke(this, e);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _onCreateControlCalled = true;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (this.Visible && this.Created && _onCreateControlCalled && !_sizeChangedInitiatedRefreshItems)
            {
                // Stop then Start restarts the 300 ms wait, so continuous resizing refreshes items
                // once, 300 ms after the last change.
                _tmrSizeChanged.Stop();
                _tmrSizeChanged.Start();
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // The base event is not raised here; the joiner decides when its callback runs.
            _selectedIndexChangedEventJoiner.Raise(null);
        }

        #endregion
    }
}
