using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StockParser;
using Xunit;

namespace StockParseTests
{
    /// <summary>
    /// The chart's work, run through the real form, StockChart and DbHelperSQL on the
    /// stand-in database that the program's App.config names. Needs a display (Xvfb).
    /// </summary>
    public class StockChartTests : IDisposable
    {
        static readonly Color Red = Color.FromArgb(255, 50, 50), Blue = Color.FromArgb(84, 252, 252);
        static readonly Color Purple = Color.FromArgb(64, 0, 128), Gray = Color.FromArgb(57, 57, 57);

        readonly StockParse.StockParse m_form = new StockParse.StockParse();
        readonly StockChart m_chart;

        public StockChartTests()
        {
            m_chart = (StockChart)m_form.Controls[0];
        }

        public void Dispose()
        {
            m_form.Dispose();
        }

        T Get<T>(string field)
        {
            return (T)typeof(StockChart).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_chart);
        }

        DataTable Rows { get { return Get<DataTable>("dt"); } }
        int Index { get { return Get<int>("m_iStockIndex"); } }
        int Level { get { return Get<int>("m_iCurScaleLevel"); } }

        static DateTime Time(DataTable dt, int i)
        {
            return (DateTime)dt.Rows[i]["StockTime"];
        }

        /// <summary>
        /// All stored days of f010, oldest first.
        /// </summary>
        static DateTime[] AllDays()
        {
            DataTable all = DbHelperSQL.Query("select top 100000 StockTime from stockdata where stockcode = 'f010' order by StockTime asc").Tables[0];
            return all.AsEnumerable().Select(r => r.Field<DateTime>(0)).ToArray();
        }

        /// <summary>
        /// Rows that fit the chart's width at a candle slot of the given pixels (margins 20, right text 50).
        /// </summary>
        int Fit(int slot)
        {
            return (m_chart.Width - 50 - 40) / slot;
        }

        /// <summary>
        /// Pixels a unit of price for the shown rows: the lowest low to the highest high fill the
        /// chart's height less the text below and both margins.
        /// </summary>
        double Scale(out float min)
        {
            min = (float)Rows.AsEnumerable().Min(r => r.Field<double>("Low"));
            float max = (float)Rows.AsEnumerable().Max(r => r.Field<double>("High"));
            return (m_chart.Height - 50 - 40) / (max - min);
        }

        void Press(Keys key)
        {
            object[] args = { new Message(), key };
            typeof(StockParse.StockParse).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, args);
            // The window repaints after each key, which rebuilds the candles that the next key reads.
            Paint();
        }

        void Call(Type type, string method, params object[] args)
        {
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_chart, args);
        }

        Bitmap Paint()
        {
            Bitmap bmp = new Bitmap(m_chart.Width, m_chart.Height);
            m_chart.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            return bmp;
        }

        static bool Near(Color c, Color want)
        {
            return Math.Abs(c.R - want.R) + Math.Abs(c.G - want.G) + Math.Abs(c.B - want.B) < 40;
        }

        static int Count(Bitmap bmp, Rectangle area, Color want)
        {
            area.Intersect(new Rectangle(Point.Empty, bmp.Size));
            int n = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (Near(bmp.GetPixel(x, y), want)) n++;
            return n;
        }

        /// <summary>
        /// The form docks the chart, which loads the newest rows oldest-first and draws each
        /// candle at the grid height of its prices, red when rising or flat, blue when falling.
        /// </summary>
        [Fact]
        public void StartDrawsNewestRowsAsCandlesOnThePriceGrid()
        {
            Assert.Equal("Form1", m_form.Text);
            Assert.Equal(DockStyle.Fill, m_chart.Dock);
            DateTime[] days = AllDays();
            DataTable dt = Rows;
            Assert.Equal(days.Skip(days.Length - Fit(27)), dt.AsEnumerable().Select(r => r.Field<DateTime>("StockTime")));

            Bitmap bmp = Paint();
            float min;
            double scale = Scale(out min);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                Color want = (double)row["Close"] < (double)row["Open"] ? Blue : Red;
                int x = 20 + i * 27 + 11;
                foreach (string price in new[] { "High", "Low" })
                {
                    int y = m_chart.Height - 50 - (int)(((double)row[price] - min) * scale);
                    Assert.True(Count(bmp, new Rectangle(x, y - 1, 1, 3), want) > 0, row["StockTime"] + " " + price);
                }
            }

            // Each paint releases the previous paint's buffer.
            Bitmap buffer = Get<Bitmap>("m_bmpBuffer");
            Paint();
            Assert.Throws<ArgumentException>(() => buffer.Width);
        }

        /// <summary>
        /// Up and Down step the level within 0..8 and reload the newest rows
        /// that fit the new candle width.
        /// </summary>
        [Fact]
        public void ZoomStepsTheLevelWithinItsRangeAndReloadsTheNewestRows()
        {
            DateTime[] days = AllDays();
            Paint();
            for (int i = 0; i < Rows.Rows.Count; i++)
                Press(Keys.Right);
            Press(Keys.Up);
            Press(Keys.Up);
            Assert.Equal(8, Level);
            Assert.Equal(days.Skip(days.Length - Fit(42)), Rows.AsEnumerable().Select(r => r.Field<DateTime>("StockTime")));
            // The newest candle stays selected in the fewer rows, so the crosshair can show it.
            Assert.Equal(Rows.Rows.Count - 1, Index);
            for (int i = 0; i < 9; i++)
                Press(Keys.Down);
            Assert.Equal(0, Level);
            Assert.Equal(Math.Min(Fit(1), days.Length), Rows.Rows.Count);
        }

        /// <summary>
        /// With the crosshair shown, the zoomed window is centred on the selected day.
        /// </summary>
        [Fact]
        public void ZoomWithTheCrosshairKeepsTheSelectedDay()
        {
            Paint();
            Call(typeof(Control), "OnClick", EventArgs.Empty);
            for (int i = 0; i < 5; i++)
                Press(Keys.Right);
            DateTime day = Time(Rows, Index);
            Press(Keys.Down);
            Assert.Equal(Fit(22), Rows.Rows.Count);
            Assert.Equal(Rows.Rows.Count / 2, Index);
            Assert.Equal(day, Time(Rows, Index));
        }

        /// <summary>
        /// A click shows the date box of the crosshair under the selected candle.
        /// </summary>
        [Fact]
        public void ClickShowsTheCrosshairDateBox()
        {
            Rectangle box = new Rectangle(20 + 11, m_chart.Height - 50, 85, 20);
            Assert.Equal(0, Count(Paint(), box, Purple));
            Call(typeof(Control), "OnClick", EventArgs.Empty);
            Assert.True(Count(Paint(), box, Purple) > 85 * 20 / 2);
        }

        /// <summary>
        /// The pointer selects the candle under it; Left and Right move the selection, and
        /// at the first or last candle page the window one trading day earlier or later.
        /// </summary>
        [Fact]
        public void PointerAndArrowsSelectAndPageByOneDay()
        {
            DateTime[] days = AllDays();
            m_form.Show();
            Paint();
            Cursor.Position = m_chart.PointToScreen(new Point(20 + 3 * 27 + 5, 100));
            Call(typeof(Control), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            Assert.Equal(3, Index);
            int iFirst = Array.IndexOf(days, Time(Rows, 0));
            int iCount = Rows.Rows.Count;
            for (int i = 0; i < 5; i++)
                Press(Keys.Left);
            Assert.Equal(0, Index);
            Assert.Equal(days[iFirst - 2], Time(Rows, 0));
            Assert.Equal(iCount, Rows.Rows.Count);

            for (int i = 0; i < iCount; i++)
                Press(Keys.Right);
            Assert.Equal(iCount - 1, Index);
            Assert.Equal(days[iFirst - 1], Time(Rows, 0));
            Assert.Equal(days[iFirst - 2 + iCount], Time(Rows, iCount - 1));
        }

        /// <summary>
        /// Paging stops at the stored data: Left at the oldest day and Right at the newest change nothing.
        /// </summary>
        [Fact]
        public void PagingStopsAtTheOldestAndNewestDay()
        {
            DateTime[] days = AllDays();
            // Before the first paint no candle is laid out: Left and Right change nothing.
            DataTable start = Rows;
            m_chart.ProcessKeyDown(Keys.Left);
            m_chart.ProcessKeyDown(Keys.Right);
            Assert.Same(start, Rows);
            Paint();
            for (int i = 0; i < Rows.Rows.Count; i++)
                Press(Keys.Right);
            DataTable newest = Rows;
            Assert.Equal(days.Last(), Time(newest, newest.Rows.Count - 1));
            Press(Keys.Right);
            Assert.Same(newest, Rows);

            for (int i = 0; i < 7; i++)
                Press(Keys.Down);
            Assert.Equal(days.First(), Time(Rows, 0));
            Press(Keys.Left);
            DataTable oldest = Rows;
            Press(Keys.Left);
            Assert.Same(oldest, Rows);
        }

        /// <summary>
        /// After the pointer rests in a candle body for 5 timer ticks, the grey detail box
        /// shows beside it.
        /// </summary>
        [Fact]
        public void RestingPointerShowsTheDetailTip()
        {
            m_form.Show();
            Paint();
            Rectangle body = Enumerable.Range(0, 8).Select(i => Get<System.Collections.Generic.List<StockInfo>>("m_listStock")[i].drawRect).OrderBy(r => -r.Height).First();
            Point pt = new Point(body.X + body.Width / 2, body.Y + body.Height / 2);
            Rectangle tip = new Rectangle(pt.X + 10, pt.Y + 10, 90, 80);
            Cursor.Position = m_chart.PointToScreen(pt);
            Assert.Equal(0, Count(Paint(), tip, Gray));
            for (int i = 0; i < 6; i++)
                Call(typeof(StockChart), "timerWatch_Tick", this, EventArgs.Empty);
            Assert.True(Count(Paint(), tip, Gray) > 90 * 80 / 2);
        }

        /// <summary>
        /// A resize reloads the rows that fit, rescales prices to the new height and hides
        /// the crosshair.
        /// </summary>
        [Fact]
        public void ResizeReloadsRescalesAndHidesTheCrosshair()
        {
            Call(typeof(Control), "OnClick", EventArgs.Empty);
            m_form.ClientSize = new Size(400, 300);
            Assert.Equal(new Size(400, 300), m_chart.Size);
            Assert.False(Get<bool>("m_bDrawCross"));
            Assert.Equal(Fit(27), Rows.Rows.Count);
            float min;
            Assert.Equal(Scale(out min), Get<double>("m_dCurYScale"), 6);
            // Narrower than the margins (a minimized window), it asks for no rows instead of failing.
            m_chart.Width = 60;
        }
    }

    /// <summary>
    /// DbHelperSQL on the database that the program's config names.
    /// </summary>
    public class DbHelperSQLTests
    {
        [Fact]
        public void QueryReturnsTheRowsAndGetSingleTheFirstCellOrNull()
        {
            DataTable t = DbHelperSQL.Query("select top 3 * from stockdata where stockcode = 'f010' order by StockTime desc").Tables[0];
            Assert.Equal(3, t.Rows.Count);
            DateTime newest = (DateTime)t.Rows[0]["StockTime"];
            Assert.True(newest > (DateTime)t.Rows[1]["StockTime"]);
            Assert.Equal(newest, DbHelperSQL.GetSingle("select top 1 StockTime from stockdata order by StockTime desc"));
            Assert.Null(DbHelperSQL.GetSingle("select top 1 StockTime from stockdata where StockTime > '" + newest + "' order by StockTime asc"));
        }
    }
}
