/*
 * A WinForms control that edits a Schedule object in place. Assigning SelectedObject copies its
 * Day and Time frequencies into radio buttons, a numeric box, text boxes and a day-of-week
 * checklist. Each control's change handler writes the edited value back into the same Schedule and
 * raises SelectedObjectModified. Daily mode keeps numbered day ranges typed as text, while weekly
 * mode stores each checked DayOfWeek as a one-day range in Day. Handlers that read SelectedObject
 * throw InvalidOperationException until a schedule has been assigned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using MisaZo.Helpers;
using MisaZo.Types;

namespace MisaZo.Win.Forms.Controls
{
    public class ScheduleUC
        : UserControl
    {
        public ScheduleUC()
        {
            InitializeComponent();
        }

        public event EventHandler SelectedObjectModified;

        public Schedule SelectedObject
        {
            get
            {
                if (_selectedObject == null)
                {
                    throw new InvalidOperationException("A schedule needs to be selected first.");
                }
                return _selectedObject;
            }
            // Assigning control values here raises their change events whenever a value actually
            // changes. Those handlers run against the schedule just stored, write the parsed
            // values back and raise SelectedObjectModified.
            set
            {
                _selectedObject = value;

                // calendar 1
                if (_selectedObject.Month != null)
                {
                    // Monthly schedules cannot be shown; the schedule is already stored in
                    // _selectedObject when this throws.
                    throw new NotImplementedException();
                }
                if (_selectedObject.Week != null)
                {
                    rbCalendar1Week.Checked = true;
                }
                else
                {
                    rbCalendar1Day.Checked = true;
                }
                // Day and Time are created when missing, so the handlers below can dereference
                // them without null checks.
                if (_selectedObject.Day == null)
                {
                    _selectedObject.Day = new Schedule.Frequency<int>();
                }
                if (_selectedObject.Time == null)
                {
                    _selectedObject.Time = new Schedule.Frequency<TimeSpan>();
                }

                // calendar 2
                if (_selectedObject.Day != null)
                {
                    if (_selectedObject.Week != null)
                    {
                        // In weekly mode each Day range's Start holds a DayOfWeek number; End is
                        // not shown.
                        cblDaysOfWeek.Value = _selectedObject.Day.Ranges
                            .Select(r => (DayOfWeek)r.Start)
                            ;
                    }
                    else
                    {
                        // NumericUpDown throws ArgumentOutOfRangeException for a value outside its
                        // Minimum and Maximum, which keep their defaults here.
                        nudDayRepeatInterval.Value = _selectedObject.Day.RepeatInterval;
                        // Writes ranges as text that tbDays_TextChanged can parse back, e.g.
                        // ranges (1,1) and (5,7) become "1, 5-7".
                        tbDays.Text = _selectedObject.Day.Ranges.ToDelimitedString(", ", (sb, r) =>
                        {
                            sb.Append(r.Start);
                            if (r.Start != r.End)
                            {
                                sb.Append("-");
                                sb.Append(r.End);
                            }
                        });
                    }
                }
                if (_selectedObject.Time != null)
                {
                    tbTimeRepeatInterval.Text = Format(_selectedObject.Time.RepeatInterval);
                    tbTimes.Text = _selectedObject.Time.Ranges.ToDelimitedString(", ", (sb, r) =>
                    {
                        sb.Append(Format(r.Start));
                        if (r.Start != r.End)
                        {
                            sb.Append("-");
                            sb.Append(Format(r.End));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Shows only the hours, minutes and seconds components, e.g. 1h30m gives "01:30:00"; any
        /// whole days are not shown.
        /// </summary>
        private string Format(TimeSpan timeSpan)
        {
            return string.Format(@"{0:hh\:mm\:ss}", timeSpan);
        }

        /// <summary>
        /// Shows the numbered-days panel only while Daily is checked, and clears Month and Week so
        /// the schedule reads as daily.
        /// </summary>
        private void rbCalendar1Day_CheckedChanged(object sender, EventArgs e)
        {
            pnlDaysNumbered.Visible = rbCalendar1Day.Checked;
            if (rbCalendar1Day.Checked)
            {
                SelectedObject.Month = null;
                SelectedObject.Week = null;
            }
            if (SelectedObject.Day == null)
            {
                SelectedObject.Day = new Schedule.Frequency<int>();
            }
            OnSelectedObjectModified(EventArgs.Empty);
        }

        /// <summary>
        /// Checking Weekly creates a Week frequency with interval 1 if none exists; unchecking
        /// removes it. Day is kept in both modes because weekly mode stores its weekdays there.
        /// </summary>
        private void rbCalendar1Week_CheckedChanged(object sender, EventArgs e)
        {
            pnlDaysOfWeek.Visible = rbCalendar1Week.Checked;
            if (rbCalendar1Week.Checked)
            {
                SelectedObject.Month = null;
                if (SelectedObject.Week == null)
                {
                    SelectedObject.Week = new Schedule.Frequency<int>
                    {
                        RepeatInterval = 1
                    };
                }
            }
            else
            {
                SelectedObject.Week = null;
            }
            if (SelectedObject.Day == null)
            {
                SelectedObject.Day = new Schedule.Frequency<int>();
            }
            OnSelectedObjectModified(EventArgs.Empty);
        }

        private void nudDayRepeatInterval_ValueChanged(object sender, EventArgs e)
        {
            SelectedObject.Day.RepeatInterval = (int)nudDayRepeatInterval.Value;
            OnSelectedObjectModified(EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds Day.Ranges from scratch on every keystroke. Text with no match leaves the list
        /// empty. The idx-th Start capture is paired with the idx-th End capture; an empty End
        /// means a single day, e.g. "3, 5-7" gives (3,3) and (5,7).
        /// </summary>
        private void tbDays_TextChanged(object sender, EventArgs e)
        {
            var match = _rgxDays.Match(tbDays.Text);
            {
                SelectedObject.Day.Ranges.Clear();
                for (var idx = 0; idx < match.Groups["Start"].Captures.Count; ++idx)
                {
                    var start = Int32.Parse(match.Groups["Start"].Captures[idx].Value);
                    // The End capture includes the hyphen and any spaces after it; TrimStart
                    // removes the hyphen and Int32.Parse accepts the leading spaces.
                    var end = match.Groups["End"].Captures[idx].Length != 0
                        ? Int32.Parse(
                            match.Groups["End"].Captures[idx].Value.TrimStart(new[] { '-' }))
                        : start;
                    SelectedObject.Day.Ranges.Add(new Range<int>(start, end));
                }
                OnSelectedObjectModified(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Blank text means a zero interval. Text that fails to parse leaves the previous interval
        /// unchanged and raises no event.
        /// </summary>
        private void tbTimeRepeatInterval_TextChanged(object sender, EventArgs e)
        {
            try
            {
                SelectedObject.Time.RepeatInterval = !string.IsNullOrWhiteSpace(tbTimeRepeatInterval.Text)
                                                         ? TimeSpan.Parse(tbTimeRepeatInterval.Text)
                                                         : TimeSpan.Zero;
                OnSelectedObjectModified(EventArgs.Empty);
            }
            catch
            {
                // not worried; user probably typing bad value
            }
        }

        /// <summary>
        /// Works like tbDays_TextChanged, but each item is parsed inside its own try, so an
        /// unparseable item is dropped while the others are kept. The event is still raised, e.g.
        /// "08:00-12:00, 18:00" gives (8h,12h) and (18h,18h).
        /// </summary>
        private void tbTimes_TextChanged(object sender, EventArgs e)
        {
            var match = _rgxTimes.Match(tbTimes.Text);
            {
                SelectedObject.Time.Ranges.Clear();
                for (var idx = 0; idx < match.Groups["Start"].Captures.Count; ++idx)
                {
                    try
                    {
                        var start = TimeSpan.Parse(
                            match.Groups["Start"].Captures[idx].Value);
                        var end = match.Groups["End"].Captures[idx].Length != 0
                            ? TimeSpan.Parse(
                                match.Groups["End"].Captures[idx].Value.TrimStart(new[] { '-' }))
                            : start;
                        SelectedObject.Time.Ranges.Add(new Range<TimeSpan>(start, end));
                    }
                    catch
                    {
                        // not worried; user probably typing bad value
                    }
                }
                OnSelectedObjectModified(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only acts in weekly mode; it replaces Day.Ranges with one single-value range per checked
        /// day, built from the enum's number, e.g. Monday is 1.
        /// </summary>
        private void cblDaysOfWeek_ValueChanged(object sender, EventArgs e)
        {
            if (_selectedObject.Week != null)
            {
                _selectedObject.Day.Ranges.Clear();

                foreach (DayOfWeek day in cblDaysOfWeek.Value)
                {
                    _selectedObject.Day.Ranges.Add(new Range<int>((int)day));
                }

                OnSelectedObjectModified(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The null-conditional invoke skips the call when nothing is subscribed.
        /// </summary>
        protected virtual void OnSelectedObjectModified(EventArgs e)
        {
            SelectedObjectModified?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pnlCalendar2 and rbCalendar1Month stay hidden and have no handlers. The two day panels
        /// start hidden and are shown by the radio handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlCalendar2 = new Panel();
            this.rbCalendar2Week = new RadioButton();
            this.rbCalendar2Day = new RadioButton();
            this.flp = new FlowLayoutPanel();
            this.pnlCalendar1 = new Panel();
            this.rbCalendar1Month = new RadioButton();
            this.rbCalendar1Week = new RadioButton();
            this.rbCalendar1Day = new RadioButton();
            this.pnlDaysNumbered = new Panel();
            this.label3 = new Label();
            this.tbDays = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.nudDayRepeatInterval = new NumericUpDown();
            this.pnlDaysOfWeek = new Panel();
            this.panel1 = new Panel();
            this.tbTimeRepeatInterval = new TextBox();
            this.label4 = new Label();
            this.tbTimes = new TextBox();
            this.label6 = new Label();
            this.cblDaysOfWeek = new DayOfWeekCBL();
            this.pnlCalendar2.SuspendLayout();
            this.flp.SuspendLayout();
            this.pnlCalendar1.SuspendLayout();
            this.pnlDaysNumbered.SuspendLayout();
            ((ISupportInitialize)(this.nudDayRepeatInterval)).BeginInit();
            this.pnlDaysOfWeek.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // pnlCalendar2
            //
            this.pnlCalendar2.Controls.Add(this.rbCalendar2Week);
            this.pnlCalendar2.Controls.Add(this.rbCalendar2Day);
            this.pnlCalendar2.Location = new Point(0, 26);
            this.pnlCalendar2.Margin = new Padding(0, 3, 0, 3);
            this.pnlCalendar2.Name = "pnlCalendar2";
            this.pnlCalendar2.Size = new Size(200, 20);
            this.pnlCalendar2.TabIndex = 1;
            this.pnlCalendar2.Visible = false;
            //
            // rbCalendar2Week
            //
            this.rbCalendar2Week.AutoSize = true;
            this.rbCalendar2Week.Location = new Point(57, 3);
            this.rbCalendar2Week.Name = "rbCalendar2Week";
            this.rbCalendar2Week.Size = new Size(61, 17);
            this.rbCalendar2Week.TabIndex = 0;
            this.rbCalendar2Week.TabStop = true;
            this.rbCalendar2Week.Text = "Weekly";
            this.rbCalendar2Week.UseVisualStyleBackColor = true;
            //
            // rbCalendar2Day
            //
            this.rbCalendar2Day.AutoSize = true;
            this.rbCalendar2Day.Location = new Point(3, 3);
            this.rbCalendar2Day.Name = "rbCalendar2Day";
            this.rbCalendar2Day.Size = new Size(48, 17);
            this.rbCalendar2Day.TabIndex = 0;
            this.rbCalendar2Day.TabStop = true;
            this.rbCalendar2Day.Text = "Daily";
            this.rbCalendar2Day.UseVisualStyleBackColor = true;
            //
            // flp
            //
            this.flp.Controls.Add(this.pnlCalendar1);
            this.flp.Controls.Add(this.pnlCalendar2);
            this.flp.Controls.Add(this.pnlDaysNumbered);
            this.flp.Controls.Add(this.pnlDaysOfWeek);
            this.flp.Controls.Add(this.panel1);
            this.flp.Dock = DockStyle.Fill;
            this.flp.FlowDirection = FlowDirection.TopDown;
            this.flp.Location = new Point(0, 0);
            this.flp.Name = "flp";
            this.flp.Size = new Size(486, 390);
            this.flp.TabIndex = 1;
            //
            // pnlCalendar1
            //
            this.pnlCalendar1.Controls.Add(this.rbCalendar1Month);
            this.pnlCalendar1.Controls.Add(this.rbCalendar1Week);
            this.pnlCalendar1.Controls.Add(this.rbCalendar1Day);
            this.pnlCalendar1.Location = new Point(0, 0);
            this.pnlCalendar1.Margin = new Padding(0, 0, 0, 3);
            this.pnlCalendar1.Name = "pnlCalendar1";
            this.pnlCalendar1.Size = new Size(200, 20);
            this.pnlCalendar1.TabIndex = 0;
            //
            // rbCalendar1Month
            //
            this.rbCalendar1Month.AutoSize = true;
            this.rbCalendar1Month.Location = new Point(124, 3);
            this.rbCalendar1Month.Name = "rbCalendar1Month";
            this.rbCalendar1Month.Size = new Size(62, 17);
            this.rbCalendar1Month.TabIndex = 0;
            this.rbCalendar1Month.TabStop = true;
            this.rbCalendar1Month.Text = "Monthly";
            this.rbCalendar1Month.UseVisualStyleBackColor = true;
            this.rbCalendar1Month.Visible = false;
            //
            // rbCalendar1Week
            //
            this.rbCalendar1Week.AutoSize = true;
            this.rbCalendar1Week.Location = new Point(57, 3);
            this.rbCalendar1Week.Name = "rbCalendar1Week";
            this.rbCalendar1Week.Size = new Size(61, 17);
            this.rbCalendar1Week.TabIndex = 0;
            this.rbCalendar1Week.TabStop = true;
            this.rbCalendar1Week.Text = "Weekly";
            this.rbCalendar1Week.UseVisualStyleBackColor = true;
            this.rbCalendar1Week.CheckedChanged += new EventHandler(this.rbCalendar1Week_CheckedChanged);
            //
            // rbCalendar1Day
            //
            this.rbCalendar1Day.AutoSize = true;
            this.rbCalendar1Day.Location = new Point(3, 3);
            this.rbCalendar1Day.Name = "rbCalendar1Day";
            this.rbCalendar1Day.Size = new Size(48, 17);
            this.rbCalendar1Day.TabIndex = 0;
            this.rbCalendar1Day.TabStop = true;
            this.rbCalendar1Day.Text = "Daily";
            this.rbCalendar1Day.UseVisualStyleBackColor = true;
            this.rbCalendar1Day.CheckedChanged += new EventHandler(this.rbCalendar1Day_CheckedChanged);
            //
            // pnlDaysNumbered
            //
            this.pnlDaysNumbered.Controls.Add(this.label3);
            this.pnlDaysNumbered.Controls.Add(this.tbDays);
            this.pnlDaysNumbered.Controls.Add(this.label2);
            this.pnlDaysNumbered.Controls.Add(this.label1);
            this.pnlDaysNumbered.Controls.Add(this.nudDayRepeatInterval);
            this.pnlDaysNumbered.Location = new Point(0, 52);
            this.pnlDaysNumbered.Margin = new Padding(0, 3, 3, 3);
            this.pnlDaysNumbered.Name = "pnlDaysNumbered";
            this.pnlDaysNumbered.Size = new Size(200, 46);
            this.pnlDaysNumbered.TabIndex = 2;
            this.pnlDaysNumbered.Visible = false;
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 29);
            this.label3.Name = "label3";
            this.label3.Size = new Size(31, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Days";
            //
            // tbDays
            //
            this.tbDays.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbDays.Location = new Point(40, 26);
            this.tbDays.Name = "tbDays";
            this.tbDays.Size = new Size(160, 20);
            this.tbDays.TabIndex = 1;
            this.tbDays.TextChanged += new EventHandler(this.tbDays_TextChanged);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(89, 2);
            this.label2.Name = "label2";
            this.label2.Size = new Size(29, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "days";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 2);
            this.label1.Name = "label1";
            this.label1.Size = new Size(34, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Every";
            //
            // nudDayRepeatInterval
            //
            this.nudDayRepeatInterval.Location = new Point(43, 0);
            this.nudDayRepeatInterval.Name = "nudDayRepeatInterval";
            this.nudDayRepeatInterval.Size = new Size(40, 20);
            this.nudDayRepeatInterval.TabIndex = 0;
            this.nudDayRepeatInterval.ValueChanged += new EventHandler(this.nudDayRepeatInterval_ValueChanged);
            //
            // pnlDaysOfWeek
            //
            this.pnlDaysOfWeek.Controls.Add(this.cblDaysOfWeek);
            this.pnlDaysOfWeek.Location = new Point(0, 104);
            this.pnlDaysOfWeek.Margin = new Padding(0, 3, 3, 3);
            this.pnlDaysOfWeek.Name = "pnlDaysOfWeek";
            this.pnlDaysOfWeek.Size = new Size(186, 94);
            this.pnlDaysOfWeek.TabIndex = 1;
            this.pnlDaysOfWeek.Visible = false;
            //
            // panel1
            //
            this.panel1.Controls.Add(this.tbTimeRepeatInterval);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.tbTimes);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Location = new Point(0, 204);
            this.panel1.Margin = new Padding(0, 3, 3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(200, 46);
            this.panel1.TabIndex = 3;
            //
            // tbTimeRepeatInterval
            //
            this.tbTimeRepeatInterval.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbTimeRepeatInterval.Location = new Point(43, 0);
            this.tbTimeRepeatInterval.Name = "tbTimeRepeatInterval";
            this.tbTimeRepeatInterval.Size = new Size(80, 20);
            this.tbTimeRepeatInterval.TabIndex = 0;
            this.tbTimeRepeatInterval.TextChanged += new EventHandler(this.tbTimeRepeatInterval_TextChanged);
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new Point(3, 29);
            this.label4.Name = "label4";
            this.label4.Size = new Size(35, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Times";
            //
            // tbTimes
            //
            this.tbTimes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbTimes.Location = new Point(44, 26);
            this.tbTimes.Name = "tbTimes";
            this.tbTimes.Size = new Size(156, 20);
            this.tbTimes.TabIndex = 1;
            this.tbTimes.TextChanged += new EventHandler(this.tbTimes_TextChanged);
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new Point(3, 2);
            this.label6.Name = "label6";
            this.label6.Size = new Size(34, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "Every";
            //
            // cblDaysOfWeek
            //
            this.cblDaysOfWeek.Location = new Point(0, 0);
            this.cblDaysOfWeek.Name = "cblDaysOfWeek";
            this.cblDaysOfWeek.Size = new Size(209, 92);
            this.cblDaysOfWeek.TabIndex = 3;
            this.cblDaysOfWeek.Text = "dayOfWeekCBL1";
            this.cblDaysOfWeek.ValueChanged += new EventHandler(this.cblDaysOfWeek_ValueChanged);
            //
            // ScheduleUC
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.flp);
            this.Name = "ScheduleUC";
            this.Size = new Size(486, 390);
            this.pnlCalendar2.ResumeLayout(false);
            this.pnlCalendar2.PerformLayout();
            this.flp.ResumeLayout(false);
            this.pnlCalendar1.ResumeLayout(false);
            this.pnlCalendar1.PerformLayout();
            this.pnlDaysNumbered.ResumeLayout(false);
            this.pnlDaysNumbered.PerformLayout();
            ((ISupportInitialize)(this.nudDayRepeatInterval)).EndInit();
            this.pnlDaysOfWeek.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// One day item: a run of digits captured as Start, then an End group that always takes
        /// part but is empty unless a hyphen and digits follow. This keeps Start and End capture
        /// counts aligned.
        /// </summary>
        private static string _daysItemRegex = RegexHelper.Group(
            RegexHelper.Group(
                RegexHelper.OneOrMore(@"\d"),
                "Start"
            ) +
            RegexHelper.ZeroOrMore(@"\s") +
            RegexHelper.Group(
                RegexHelper.ZeroOrOne(
                    RegexHelper.Group(
                        RegexHelper.Text(@"-") +
                        RegexHelper.ZeroOrMore(@"\s") +
                        RegexHelper.Group(
                            RegexHelper.OneOrMore(@"\d")
                        )
                    )
                ),
                "End"
            )
            )
            ;
        /// <summary>
        /// A time value is any run of characters other than hyphen and comma, so TimeSpan.Parse
        /// decides what is valid.
        /// </summary>
        private static string _timeValueRegex =
            RegexHelper.OneOrMore(RegexHelper.NotCharacters(@"-", @","))
            ;
        private static string _timesItemRegex = RegexHelper.Group(
            RegexHelper.Group(
                _timeValueRegex,
                "Start"
            ) +
            RegexHelper.ZeroOrMore(@"\s") +
            RegexHelper.Group(
                RegexHelper.ZeroOrOne(
                    RegexHelper.Group(
                        RegexHelper.Text(@"-") +
                        RegexHelper.ZeroOrMore(@"\s") +
                        RegexHelper.Group(
                            _timeValueRegex
                        )
                    )
                ),
                "End"
            )
            )
            ;
        /// <summary>
        /// Static initializers run in textual order, so the item patterns above must stay declared
        /// before these regexes or these regexes would be built from null strings. Items are
        /// separated by commas with optional spaces.
        /// </summary>
        private static readonly Regex _rgxDays = new Regex(
            _daysItemRegex +
            RegexHelper.ZeroOrMore(
                RegexHelper.Group(
                    RegexHelper.ZeroOrMore(@"\s") +
                    RegexHelper.Text(@",") +
                    RegexHelper.ZeroOrMore(@"\s") +
                    _daysItemRegex
                )
            )
            );
        private static readonly Regex _rgxTimes = new Regex(
            _timesItemRegex +
            RegexHelper.ZeroOrMore(
                RegexHelper.Group(
                    RegexHelper.ZeroOrMore(@"\s") +
                    RegexHelper.Text(@",") +
                    RegexHelper.ZeroOrMore(@"\s") +
                    _timesItemRegex
                )
            )
            );

        /// <summary>
        /// Null until SelectedObject is assigned. cblDaysOfWeek_ValueChanged reads it directly,
        /// bypassing the getter's check.
        /// </summary>
        private Schedule _selectedObject;

        private Panel pnlCalendar2;
        private RadioButton rbCalendar2Week;
        private RadioButton rbCalendar2Day;
        private FlowLayoutPanel flp;
        private Panel pnlCalendar1;
        private RadioButton rbCalendar1Month;
        private RadioButton rbCalendar1Week;
        private RadioButton rbCalendar1Day;
        private Panel pnlDaysNumbered;
        private Label label3;
        private TextBox tbDays;
        private Label label2;
        private Label label1;
        private NumericUpDown nudDayRepeatInterval;
        private Panel pnlDaysOfWeek;
        private DayOfWeekCBL cblDaysOfWeek;
        private Panel panel1;
        private Label label4;
        private TextBox tbTimes;
        private Label label6;
        private TextBox tbTimeRepeatInterval;
        private IContainer components = null;
    }
}
