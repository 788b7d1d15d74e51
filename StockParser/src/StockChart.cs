/*
 * Draws a candlestick chart from rows of a stockdata table onto a double-buffered user control,
 * with date and price axes, a click-activated crosshair and a hover tooltip. InitData takes candle
 * width and gap from the current zoom level, queries as many rows as fit across the plot, and sets
 * the price range and vertical scale. DrawStock renders every row into an off-screen bitmap and
 * rebuilds m_listStock with each candle's screen geometry, which the mouse and key handlers then
 * index into. Resizing, zooming and paging past either edge re-query the data; moving the cursor,
 * clicking and timer ticks only repaint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace StockParser
{
    /// <summary>
    /// dt holds the loaded rows oldest to newest and m_listStock the candles from the last paint,
    /// so list index i is both row i and the i-th candle from the left.
    /// </summary>
    public class StockChart : UserControl
    {
        #region 成员属性
        // 定时器
        private Timer timerWatch;

        // 定义画笔的属性
        Color blueColor = Color.FromArgb(84, 252, 252);
        Color redColor = Color.FromArgb(255, 50, 50);
        Color redColor2 = Color.FromArgb(128, 0, 0);
        Pen bluePen;
        Pen redPen;
        Pen whitePen;
        Pen redDotPen;
        SolidBrush purpleBrush;
        SolidBrush blueBrush;
        SolidBrush redBrush;
        SolidBrush grayBrush;
        SolidBrush whiteBrush;
        SolidBrush yellowBrush;

        // 绘图区域面积
        private Rectangle rectPanel;

        // 绘制的数据
        private DataTable dt;

        /// <summary>
        /// Owns timerWatch, which InitializeComponent registers here, so disposing this container
        /// in Dispose also disposes the timer.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Body width in pixels, set in InitData from column 0 of the zoom row minus 2 and never
        /// below 1.
        /// </summary>
        private int m_iCurRectWidth = 0;        // K线矩形宽度
        /// <summary>
        /// Gap between candles, taken from column 1 of the zoom row; InitData overwrites this
        /// starting value.
        /// </summary>
        private int m_iCurSpaceWidth = 3;       // 矩形左右间隔
        private int m_iMargin = 20;             // 边界空白
        /// <summary>
        /// Height of the date strip under the plot; every candle's upward Y is offset by it before
        /// being flipped to screen coordinates.
        /// </summary>
        private int m_iBottomTextSpace = 50;    // 底部文字空白
        private int m_iRightTextSpace = 50;     // 右侧文字空白
        /// <summary>
        /// Recreated at the control's size on every paint, after the previous bitmap is disposed.
        /// </summary>
        private Bitmap m_bmpBuffer;
        /// <summary>
        /// Cursor position seen on the previous timer tick; a match on the next tick counts as the
        /// cursor resting.
        /// </summary>
        private Point m_ptLastMouse;

        // 当前表格的最大值和最小值
        private float m_fCurMax = 0f;
        /// <summary>
        /// Lowest Low of dt, set in InitData; the gridline labels and the crosshair price convert
        /// pixels back to prices with it.
        /// </summary>
        private float m_fCurMin = 0f;

        // y轴坐标放大比例
        private double m_dCurYScale = 0;

        // 缩放等级
        int[,] m_arrDrawInfo = new int[,]
        {
            {1,0},
            {1,2},
            {3,2},
            {7,3},
            {10,4},
            {15,4},
            {20,4},
            {25,4},
            {40,4}
        };

        // 当前缩放等级
        private int m_iDefaultScaleLevel = 7;
        /// <summary>
        /// Row of m_arrDrawInfo in use. ProcessKeyDown keeps it within the table's nine rows (0 to
        /// 8), and the constructor starts it at 7, the row {25,4}.
        /// </summary>
        private int m_iCurScaleLevel = 0;

        // 当前网状线宽度的最大值和最小值
        private int m_iMinGridHeight = 70;
        /// <summary>
        /// Bounds on the spacing of the horizontal gridlines; DrawStock derives a gridline count
        /// from both.
        /// </summary>
        private int m_iMaxGridHeight = 95;

        // 当前选中的股票
        private int m_iStockIndex = 0;

        // 绘制十字线
        private bool m_bDrawCross = false;

        // 缩放中心变更
        private bool m_bZoomCenterChange = false;

        // 当前绘制的股票
        List<StockInfo> m_listStock = new List<StockInfo>();

        // 鼠标指针停留的次数
        private int m_iMousePointSameTimes = 0;

        // 鼠标指针停留停留时间阀值,调用时长=定义的值*定时器时长
        int m_iDelay = 5;
        #endregion 结束定义的成员属性

        #region 构造函数系列
        /// <summary>
        /// Creates the pens and brushes, wires the timer and the mouse handlers, enables the styles
        /// that route all drawing through OnPaint, and starts at the default zoom level. Data
        /// arrives only through InitData.
        /// </summary>
        public StockChart()
        {
            bluePen = new Pen(blueColor);
            redPen = new Pen(redColor);
            whitePen = new Pen(Color.White);
            redDotPen = new Pen(redColor);
            purpleBrush = new SolidBrush(Color.FromArgb(64, 0, 128));
            blueBrush = new SolidBrush(blueColor);
            redBrush = new SolidBrush(redColor);
            whiteBrush = new SolidBrush(Color.White);
            yellowBrush = new SolidBrush(Color.Yellow);
            grayBrush = new SolidBrush(Color.FromArgb(57, 57, 57));

            InitializeComponent();

            // 屏蔽窗口背景擦除以实现双缓冲
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // ResizeRedraw repaints the whole control on a size change instead of only the newly
            // exposed strip.
            this.SetStyle(ControlStyles.ResizeRedraw, true);

            m_iCurScaleLevel = m_iDefaultScaleLevel;
        }

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerWatch = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();

            this.timerWatch.Enabled = true;
            this.timerWatch.Tick += new System.EventHandler(this.timerWatch_Tick);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Name = "StockChart";
            this.Click += new System.EventHandler(this.StockChart_Click);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.StockChart_MouseMove);
            this.ResumeLayout(false);
        }
        #endregion 结束构造函数系列

        #region 方法系列
        /// <summary>
        /// 初始化值
        /// </summary>
        /// <param name="strTime"></param>
        /// <param name="bIsMinTime"></param>
        private void InitData(string strTime = "", bool bIsMinTime = true)
        {
            // 计算当前的宽度
            m_iCurRectWidth = m_arrDrawInfo[m_iCurScaleLevel, 0] - 2 > 0 ? m_arrDrawInfo[m_iCurScaleLevel, 0] - 2 : 1;
            // Level 0 {1,0} yields width 1-2 = -1, raised to 1 by the line above, with gap 0, so
            // each candle takes 1 pixel. Level 7 {25,4} yields width 23 and gap 4, a 27-pixel
            // slot.
            m_iCurSpaceWidth = m_arrDrawInfo[m_iCurScaleLevel, 1];

            // 计算绘图区域
            rectPanel = this.Bounds;
            // Only Width and Height of rectPanel are read later. Its X and Y come from Bounds,
            // which is the control's position in its parent.
            rectPanel.Size = new Size(rectPanel.Size.Width - m_iRightTextSpace, rectPanel.Size.Height - m_iBottomTextSpace);

            // Number of candles that fit across the plot area after both margins. Example: width
            // 600 at level 7 (slot 25+4=29 px) gives floor((600-40)/29) = 19 rows requested. A chart
            // narrower than its margins (a minimized window) asks for none.
            int iMaxItems = Math.Max(0, (int)Math.Floor((rectPanel.Width - m_iMargin * 2) * 1.0 / (m_iCurRectWidth + m_iCurSpaceWidth)));

            // Each path below fills {condition} or returns before querying, and the zoom-center
            // block may replace the whole statement.
            String strSql = "select top " + iMaxItems + " * from stockdata where stockcode = 'f010' {condition}";
            // True when the query returns rows newest first, so they must be re-sorted ascending.
            // It is false only for left paging, whose query already returns rows ascending.
            bool bIsNewMode = true;

            // An empty strTime loads the newest iMaxItems rows. A time pages the window by exactly
            // one row.
            if (strTime != "")
            {
                if (bIsMinTime)
                {
                    // Left paging finds the time just before the current first candle. The window
                    // then starts there and runs forward, so one older row appears on the left. If
                    // no earlier row exists, the method returns and dt stays as it was.
                    object objRet = DbHelperSQL.GetSingle("select top 1 Stocktime from stockdata where StockTime < '" + strTime.Replace("'", "''") + "' order by stocktime desc");
                    if (objRet != null)
                    {
                        strSql = strSql.Replace("{condition}", " and Stocktime >= '" + objRet.ToString().Replace("'", "''") + "' order by stocktime asc");
                        bIsNewMode = false;
                    }
                    else
                        return;
                }
                else
                {
                    // Right paging finds the time just after the current last candle. The newest
                    // iMaxItems rows up to it are taken, so one newer row appears on the right.
                    // With none later, the method returns unchanged.
                    object objRet = DbHelperSQL.GetSingle("select top 1 Stocktime from stockdata where StockTime > '" + strTime.Replace("'", "''") + "' order by stocktime asc");
                    if (objRet != null)
                    {
                        strSql = strSql.Replace("{condition}", " and StockTime <= '" + objRet.ToString().Replace("'", "''") + "' order by stocktime desc");
                    }
                    else
                        return;
                }
            }
            else
            {
                strSql = strSql.Replace("{condition}", " order by stocktime desc");
            }

            // Stays default, with drawMid 0, unless the zoom-center block replaces it. A default
            // value skips the index search after the query.
            StockInfo info = new StockInfo();
            // Any exception in this block, such as m_listStock being empty or the lower query
            // returning no rows, leaves strSql as built above.
            try
            {
                // 更新缩放中心部分
                if (m_bZoomCenterChange)
                {
                    info = m_listStock[m_iStockIndex];
                    // With 19 items, Math.Round(9.5) rounds to even and gives 10. The 10 rows from
                    // the selected time onward then fix the right edge, which places the selected
                    // candle near the middle of the new window when enough later rows exist.
                    int iCenter = (int)Math.Round(iMaxItems * 1.0 / 2);
                    string strSqlLower = "select top " + iCenter + " stocktime from stockdata where stockcode = 'f010' and stocktime >= '" + info.time.ToString().Replace("'", "''") + "' order by stocktime asc";
                    DataTable dtLower = DbHelperSQL.Query(strSqlLower).Tables[0];
                    // The last row of that ascending result is the farthest time forward. It
                    // becomes the newest row of the recentred window.
                    object objLower = dtLower.Rows[dtLower.Rows.Count - 1][0];
                    if (objLower != null)
                    {
                        strSql = "select top " + iMaxItems + " * from stockdata where stockcode = 'f010'" + "and stocktime <='" + objLower.ToString().Replace("'", "''") + "' order by stocktime desc";
                    }
                }
            }
            catch (Exception e)
            {

            }

            // 需要进行查询
            DataSet ds = DbHelperSQL.Query(strSql);
            // An empty or missing result sets dt to null. DrawStock then paints only the empty
            // buffer.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                if (bIsNewMode)
                {
                    // 离初始日期更近,正序排序   
                    DataRow[] arrNew = ds.Tables[0].Select("", "Stocktime asc");
                    // Clone copies the columns without rows. The rows sorted ascending are
                    // imported into it, so row order matches left-to-right drawing.
                    dt = ds.Tables[0].Clone();
                    dt.Clear();

                    foreach (DataRow row in arrNew)
                        dt.ImportRow(row);
                }
                else
                {
                    // 离初始日期更远,逆序排序
                    dt = ds.Tables[0];
                }

                // 更新当前数据
                m_fCurMax = (float)dt.AsEnumerable().Select(t => t.Field<double>("High")).Max();
                // The lowest Low becomes the bottom of the price axis. The next line stretches the
                // span up to the highest High over the plot height minus both margins. Example:
                // control height 400 gives a plot height of 350 and a span of 310 pixels. The
                // lowest Low lands on the axis at y 350 and the highest High at y 40.
                m_fCurMin = (float)dt.AsEnumerable().Select(t => t.Field<double>("Low")).Min();

                // 以绘图区域的高度为最大高度
                m_dCurYScale = (rectPanel.Height - m_iMargin * 2) / (m_fCurMax - m_fCurMin);

                // 确定当前位置的索引
                if (info.drawMid != 0)
                {
                    // Finds the row matching the remembered selected time, so the crosshair stays
                    // on the same candle after a zoom. A row whose time cannot be cast is skipped.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        try
                        {
                            if ((DateTime)dt.Rows[i]["Stocktime"] == info.time)
                            {
                                m_iStockIndex = i;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }

                // 数据变少时保持当前索引在范围内
                if (m_iStockIndex > dt.Rows.Count - 1)
                    m_iStockIndex = dt.Rows.Count - 1;
            }
            else
                dt = null;  // 没查询进来时将数据置为空

            // Cleared on every path that reaches here, so only the reload right after a zoom key
            // recentres.
            m_bZoomCenterChange = false;
        }

        /// <summary>
        /// 绘制k线图
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            DrawStock(e.Graphics);
        }

        /// <summary>
        /// Draws all candles from dt, then axes, labels, gridlines, the crosshair and the tooltip,
        /// into a new bitmap, and copies it to the screen at the end. m_listStock is rebuilt during
        /// this pass, so handlers see the geometry from the latest paint.
        /// </summary>
        private void DrawStock(Graphics tg)
        {
            // 先修正复制使用双缓冲技术,释放上次的缓冲
            if (m_bmpBuffer != null)
                m_bmpBuffer.Dispose();
            m_bmpBuffer = new Bitmap(this.Width, this.Height);
            Graphics g = Graphics.FromImage(m_bmpBuffer);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;

            if (dt != null)
            {
                // Rebuilt in dt row order so the index derived from mouse X in other handlers
                // lines up with these candles.
                m_listStock.Clear();
                int iLevelMax = m_arrDrawInfo.GetLength(0);

                // 以图像左下角的坐标为原点进行绘制
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    #region 绘制k线图
                    // 获取当前的开收和最高最低点
                    double dOpen = ((double)dt.Rows[i]["Open"] - m_fCurMin) * m_dCurYScale;
                    double dClose = ((double)dt.Rows[i]["Close"] - m_fCurMin) * m_dCurYScale;
                    double dHigh = ((double)dt.Rows[i]["High"] - m_fCurMin) * m_dCurYScale;
                    // The four values are pixel heights above the plot bottom, not screen
                    // coordinates.
                    double dLow = ((double)dt.Rows[i]["Low"] - m_fCurMin) * m_dCurYScale;

                    // 获取矩形的左上角位置
                    int iRectX = m_iMargin + i * (m_iCurRectWidth + m_iCurSpaceWidth);
                    // Y values are measured upward from the bottom and flipped later by
                    // ConvertRectCoordinate or Height-y.
                    int iRectY = (int)(Math.Max(dOpen, dClose)) + m_iBottomTextSpace;

                    // 上下两线的中线的X轴坐标
                    int iMidX = (iRectX * 2 + m_iCurRectWidth) / 2;

                    // 最高价和最低价的Y轴坐标
                    int iHighY = (int)(dHigh) + m_iBottomTextSpace;
                    int iLowY = (int)(dLow) + m_iBottomTextSpace;
                    // Example: with control height 400, open at 100 px and close at 160 px, iRectY
                    // is 210. The flip gives screen Y 190 and height 60, so the body bottom falls
                    // at 250, which is 400 minus 150.
                    int iStockHeight = (int)Math.Abs(dOpen - dClose);   // 一定要为正

                    // 绘制的下边框的 Y轴坐标
                    int iFloorY = (int)(Math.Min(dOpen, dClose)) + m_iBottomTextSpace;

                    // 创建矩形
                    Rectangle rectStock = new Rectangle(iRectX, iRectY, m_iCurRectWidth, iStockHeight);

                    // 进行坐标系转换
                    rectStock = this.ConvertRectCoordinate(this.Height, rectStock);

                    // 绘制图像
                    Pen currentPen = redPen;
                    // Open above close marks a falling candle, filled and outlined blue. A rising
                    // candle gets only a red outline.
                    if (dOpen > dClose)
                    {
                        currentPen = bluePen;
                        g.FillRectangle(blueBrush, rectStock);
                    }
                    g.DrawRectangle(currentPen, rectStock);

                    // 绘制k线上下线
                    if (iHighY != iRectY)
                        g.DrawLine(currentPen, iMidX, this.Height - iHighY, iMidX, this.Height - iRectY);
                    // A wick is drawn only where High is above the body top or Low is below the
                    // body bottom.
                    if (iLowY != iFloorY)
                        g.DrawLine(currentPen, iMidX, this.Height - iLowY, iMidX, this.Height - iFloorY);

                    // 保存股票信息
                    StockInfo info = new StockInfo();
                    info.open = (Double)dt.Rows[i]["Open"];
                    info.close = (Double)dt.Rows[i]["Close"];
                    info.high = (Double)dt.Rows[i]["High"];
                    info.low = (Double)dt.Rows[i]["Low"];
                    // Parsed from the column's string form. InitData compares this time against
                    // the column cast directly to DateTime.
                    info.time = DateTime.Parse(dt.Rows[i]["StockTime"].ToString());
                    info.drawRect = rectStock;
                    info.drawMid = iMidX;
                    info.drawCloseY = iHighY;
                    if (dOpen > dClose)
                        info.drawCloseY = iLowY;
                    m_listStock.Add(info);
                    #endregion 结束绘制K线图
                }

                // 向右上角绘制坐标系
                g.DrawLine(redPen, 0, rectPanel.Height, this.Width, rectPanel.Height);
                // The axes lie along the bottom and right edges of the plot, leaving the date and
                // price strips outside.
                g.DrawLine(redPen, rectPanel.Width, 0, rectPanel.Width, this.Height);

                #region 绘制横竖坐标
                // 绘制横坐标,绘制年月日坐标,先粗略计算横坐标宽度
                if (m_iCurScaleLevel > iLevelMax - 3)
                {
                    // 绘制日期
                    foreach (StockInfo info in m_listStock)
                    {
                        // 绘制下面的线
                        g.DrawLine(redPen, info.drawMid, rectPanel.Height, info.drawMid, rectPanel.Height + 5);
                        // Levels 7 and 8, the two above iLevelMax - 3, have slots wide enough to
                        // label every candle with its day of month.
                        g.DrawString(info.time.Day.ToString(), this.Font, redBrush, info.drawMid + 2, rectPanel.Height + 2);
                    }
                }
                else if (m_arrDrawInfo[m_iCurScaleLevel, 1] > 0)
                {
                    // 绘制月份
                    foreach (StockInfo info in m_listStock)
                    {
                        // Levels 1 to 6, which have a nonzero gap, mark only candles dated the 1st
                        // with the month number. A month whose 1st has no row gets no mark.
                        if (info.time.Day == 1)
                        {
                            // 绘制下面的线
                            g.DrawLine(redPen, info.drawMid, rectPanel.Height, info.drawMid, rectPanel.Height + 5);
                            g.DrawString(info.time.Month.ToString(), this.Font, redBrush, info.drawMid + 2, rectPanel.Height + 2);
                        }
                    }
                }
                else
                {
                    // 绘制年份
                    foreach (StockInfo info in m_listStock)
                    {
                        // Reached only at level 0, the one zoom row with zero gap. It marks
                        // candles dated January 1 with the year.
                        if (info.time.Month == 1 && info.time.Day == 1)
                        {
                            // 绘制下面的线
                            g.DrawLine(redPen, info.drawMid, rectPanel.Height, info.drawMid, rectPanel.Height + 5);
                            g.DrawString(info.time.Year.ToString(), this.Font, redBrush, info.drawMid + 2, rectPanel.Height + 2);
                        }
                    }
                }

                // 绘制横坐标条数
                int iMaxGrid = (int)Math.Ceiling(rectPanel.Height * 1.0 / m_iMaxGridHeight);
                int iMinGrid = (int)Math.Floor(rectPanel.Height * 1.0 / m_iMinGridHeight);
                int iGrids = iMaxGrid;
                if (iMinGrid - iMaxGrid > 1)
                {
                    // Example: plot height 350 gives ceil(350/95) = 4 and floor(350/70) = 5, which
                    // differ by 1, so 4 grids. Plot height 1000 gives 11 and 14, and
                    // Math.Round(12.5) yields 12.
                    iGrids = (int)Math.Round((iMinGrid + iMaxGrid) * 1.0 / 2);
                }

                // 计算横坐标间隔
                int iSpace = (int)Math.Round(rectPanel.Height * 1.0 / iGrids);
                // Only interior lines are drawn. Example: height 350 with 4 grids gives spacing
                // Math.Round(87.5) = 88, so lines fall at y 262, 174 and 86.
                for (int i = 1; i < iGrids; i++)
                {
                    int iFinalY = rectPanel.Height - iSpace * i;
                    g.DrawLine(redDotPen, 0, iFinalY, rectPanel.Width, iFinalY);

                    // 计算真实值并绘制
                    int iActual = (int)Math.Round(iSpace * i / m_dCurYScale + m_fCurMin);
                    // The label reverses the candle mapping. A line iSpace*i above the axis shows
                    // price iSpace*i/scale + min, rounded to an integer.
                    g.DrawString(iActual.ToString(), this.Font, redBrush, rectPanel.Width + 1, iFinalY - 2);
                }
                #endregion 结束绘制横竖坐标

                #region 绘制十字线
                // 绘制十字线
                Point ptPos = this.PointToClient(Control.MousePosition);
                // The vertical line runs through the selected candle's middle, while the
                // horizontal line and its price label follow the cursor's Y.
                if (m_bDrawCross)
                {
                    // InitData and SetStockIndex keep m_iStockIndex within the list bounds.
                    StockInfo info = m_listStock[m_iStockIndex];
                    g.DrawLine(whitePen, info.drawMid, 0, info.drawMid, this.Height - m_iBottomTextSpace);

                    // 绘制日期文字
                    Rectangle rectDateText = new Rectangle(info.drawMid, this.Height - m_iBottomTextSpace, 85, 20);
                    g.FillRectangle(purpleBrush, rectDateText);
                    g.DrawRectangle(redPen, rectDateText);
                    // DayOfWeek counts from Sunday as 0, matching the order of the seven weekday
                    // characters picked by Substring.
                    g.DrawString(info.time.ToString("yyyy-MM-dd") + "," + "日一二三四五六".Substring((int)info.time.DayOfWeek, 1), this.Font, redBrush, info.drawMid + 2, this.Height - m_iBottomTextSpace + 5);

                    // The horizontal line stops at the price strip, where the label box for the
                    // cursor's price is drawn.
                    g.DrawLine(whitePen, 0, ptPos.Y, this.Width - m_iRightTextSpace, ptPos.Y);

                    // 绘制纵坐标文字
                    int iStockHeight = (int)Math.Round((this.Height - ptPos.Y - m_iBottomTextSpace) / m_dCurYScale + m_fCurMin);
                    // The cursor price comes from Height - Y - 50, the cursor's height above the
                    // plot bottom, converted back through the scale and minimum.
                    Rectangle rectHorizontal = new Rectangle(this.Width - m_iRightTextSpace, ptPos.Y - 10, m_iRightTextSpace, 20);
                    g.FillRectangle(purpleBrush, rectHorizontal);
                    g.DrawRectangle(redPen, rectHorizontal);
                    g.DrawString(iStockHeight.ToString(), this.Font, redBrush, this.Width - m_iRightTextSpace + 2, ptPos.Y - 5);
                }
                #endregion 结束绘制十字线

                #region 绘制k线详细信息
                // 在定时器启动后的特定时间后才绘制详细信息
                if (m_iMousePointSameTimes >= m_iDelay)
                {
                    //获取鼠标当前时间
                    int iIndex = (int)Math.Floor((ptPos.X - m_iMargin) * 1.0 / (m_iCurRectWidth + m_iCurSpaceWidth));
                    // An index outside the list, such as from a cursor left of the margin, throws,
                    // and the catch skips the tooltip.
                    try
                    {
                        StockInfo info = m_listStock[iIndex];
                        // The tooltip appears only when the cursor is inside the candle body, not
                        // on a wick or in a gap.
                        if (info.drawRect.Contains(ptPos))
                        {
                            int iRectX = ptPos.X + 10;
                            int iRectY = ptPos.Y + 10;
                            Rectangle rect = new Rectangle(iRectX, iRectY, 90, 80);
                            g.FillRectangle(grayBrush, rect);
                            // The bold font is created per paint and disposed right after the date
                            // line is drawn.
                            Font ft = new Font(this.Font, FontStyle.Bold);
                            g.DrawString(info.time.ToString("yyyy-MM-dd") + "," + "日一二三四五六".Substring((int)info.time.DayOfWeek, 1), ft, yellowBrush, iRectX + 2, iRectY + 5);
                            ft.Dispose();
                            g.DrawString("开:" + info.open.ToString(), this.Font, whiteBrush, iRectX + 2, iRectY + 5 + 15);
                            g.DrawString("高:" + info.high.ToString(), this.Font, whiteBrush, iRectX + 2, iRectY + 5 + 15 * 2);
                            g.DrawString("低:" + info.low.ToString(), this.Font, whiteBrush, iRectX + 2, iRectY + 5 + 15 * 3);
                            g.DrawString("收:" + info.close.ToString(), this.Font, whiteBrush, iRectX + 2, iRectY + 5 + 15 * 4);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
                #endregion 结束绘制k线详细信息
            }

            // 将缓冲中的图画到主界面上
            g.Dispose();
            // The finished frame goes to the screen in one DrawImage, so partial drawing is never
            // visible.
            tg.DrawImage(m_bmpBuffer, 0, 0);
        }

        /// <summary>
        /// 自定义坐标转换
        /// </summary>
        /// <param name="height">画布的总高度</param>
        /// <param name="rectOrigin">原来的矩形</param>
        /// <returns>转换后的矩形</returns>
        private Rectangle ConvertRectCoordinate(int height, Rectangle rectOrigin)
        {
            // Turns an upward Y into a screen Y. Because callers pass the body's upper edge, the
            // result is the rectangle's top-left corner.
            rectOrigin.Y = height - rectOrigin.Y;
            return rectOrigin;
        }
        #endregion 结束方法系列

        #region Event系列
        /// <summary>
        /// 调整大小事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The row count depends on width, so the crosshair is hidden and the data is
            // re-queried for the new size.
            m_bDrawCross = false;
            this.ReDrawStock();
        }

        /// <summary>
        /// 重绘股票图
        /// </summary>
        /// <param name="bInitData"></param>
        private void ReDrawStock(bool bInitData = true)
        {
            // With false, dt is kept and only a repaint happens, as cursor, click and timer
            // updates need.
            if(bInitData)
            InitData();
            this.Invalidate();
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void StockChart_MouseMove(object sender, MouseEventArgs e)
        {
            // 判断数据
            if (m_listStock.Count == 0)
                return;

            // 重新设置当前的索引
            Point ptPos = this.PointToClient(Control.MousePosition);
            // Example: slot 27 and margin 20, so X 100 gives floor(80/27) = 2, the third candle.
            // SetStockIndex clamps any value outside the list.
            int iIndex = (int)Math.Floor((ptPos.X - m_iMargin) * 1.0 / (m_iCurRectWidth + m_iCurSpaceWidth));

            // 验证定时器已经启动
            if (m_iMousePointSameTimes >= m_iDelay)
                SetStockIndex(iIndex, true);
            else
                SetStockIndex(iIndex, false);
        }

        /// <summary>
        /// 设置当前股票索引
        /// </summary>
        /// <param name="iStockIndex"></param>
        /// <param name="bForceRedraw"></param>
        private void SetStockIndex(int iStockIndex, bool bForceRedraw = false)
        {
            // The index is clamped to the list bounds. Callers only call it with candles loaded.
            if (iStockIndex < 0) iStockIndex = 0;
            else if (iStockIndex > m_listStock.Count - 1) iStockIndex = m_listStock.Count - 1;

            // 保存当前股票索引
            m_iStockIndex = iStockIndex;

            // Without the crosshair or a forced redraw, only the index is stored, and no repaint
            // occurs.
            if (m_bDrawCross || bForceRedraw)
                this.ReDrawStock(false);
        }

        /// <summary>
        /// 绘制十字线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void StockChart_Click(object sender, EventArgs e)
        {
            // Clicking shows the crosshair on the candle last selected by mouse movement. It stays
            // shown until a resize.
            m_bDrawCross = true;
            this.ReDrawStock(false);
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="key"></param>
        public void ProcessKeyDown(Keys key)
        {
            // 计算出最大等级
            int iLevelMax = m_arrDrawInfo.GetLength(0);

            // Up moves to a higher zoom row with wider slots and fewer rows, and Down to a lower
            // one. Both re-query. With the crosshair shown, the reload recentres on the selected
            // candle.
            if (key == Keys.Up)
            {
                if (m_bDrawCross)
                    m_bZoomCenterChange = true;

                m_iCurScaleLevel++;
                // At the ends of the table, extra presses keep the level but still trigger a
                // re-query.
                if (m_iCurScaleLevel > iLevelMax - 1) m_iCurScaleLevel = iLevelMax - 1;
                this.ReDrawStock();
            }
            else if (key == Keys.Down)
            {
                if (m_bDrawCross)
                    m_bZoomCenterChange = true;

                m_iCurScaleLevel--;
                if (m_iCurScaleLevel < 0) m_iCurScaleLevel = 0;
                this.ReDrawStock();
            }
            else if (m_listStock.Count == 0)
                return;     // 没有数据时不移动
            else if (key == Keys.Left)
            {
                // At the left or right edge, the next page of data is loaded instead of moving the
                // index.
                if (m_iStockIndex == 0)      // 已经向左移动到顶点
                {
                    // At the leftmost candle, the window shifts back one row instead. The index
                    // stays 0, so the crosshair lands on the newly loaded older candle.
                    DateTime minTime = m_listStock[0].time;
                    InitData(minTime.ToString(), true);
                    // Invalidate is called directly because the repaint must follow the InitData
                    // call made with a time.
                    this.Invalidate();
                }
                else
                    this.SetStockIndex(m_iStockIndex - 1);
            }
            else if (key == Keys.Right)
            {
                // At the rightmost candle, the window shifts forward one row. InitData clamps the
                // index if fewer rows come back.
                if (m_iStockIndex == m_listStock.Count - 1)
                {
                    DateTime maxTime = m_listStock[m_listStock.Count - 1].time;
                    InitData(maxTime.ToString(), false);
                    this.Invalidate();
                }
                else
                    this.SetStockIndex(m_iStockIndex + 1);
            }
        }

        /// <summary>
        /// 定时器事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerWatch_Tick(object sender, EventArgs e)
        {
            // 计算鼠标和上次记录的鼠标的距离
            Point ptLast = this.PointToClient(Control.MousePosition);
            // Any movement resets the rest counter. The tooltip therefore needs m_iDelay
            // consecutive ticks with the cursor still.
            if (m_ptLastMouse != ptLast)
            {
                m_ptLastMouse = ptLast;
                m_iMousePointSameTimes = 0;
            }
            else
            {
                // 计算次数
                if (m_iMousePointSameTimes < m_iDelay)
                {
                    m_iMousePointSameTimes++;
                    // The control repaints on each counting tick up to m_iDelay and stops
                    // repainting once the tooltip threshold is reached.
                    this.ReDrawStock(false);
                }
            }
        }
        #endregion 结束Event系列
    }
}
