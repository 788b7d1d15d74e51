/*
 * Holds one candle's open, close, high and low prices and its date, together with the rectangle
 * and pixel coordinates that a chart fills in to draw it.
 */
using System;
using System.Drawing;

namespace StockParser
{
    /// <summary>
    /// 一根K线的数据及其绘制位置
    /// </summary>
    public class StockInfo
    {
        // 开收和最高最低价
        public double open;
        public double close;
        public double high;
        public double low;

        // 日期
        public DateTime time;

        // K线矩形、中线的X轴坐标和上端的Y轴坐标
        public Rectangle drawRect;
        public int drawMid;
        public int drawCloseY;
    }
}
