// Stand-in for the native trace engine that the graph library links in: the wrapper functions it
// exports to the controls (colours, pen widths, strings, hit tests and text windows).
using System;
using System.Windows;
using System.Windows.Media;

namespace Agilent.SA.TekInstr.Wpf
{
    internal static class TraceHelper
    {
        /// <summary>
        /// The colour of a GDI COLORREF (red in the low byte).
        /// </summary>
        public static Color DrawRgb(int rgb)
        {
            return Color.FromRgb((byte) rgb, (byte) (rgb >> 8), (byte) (rgb >> 16));
        }

        public static uint DrawFgndColor(Color color)
        {
            return Module1.ColorToRgb(color);
        }

        public static Rect RectFromCRect(tagRECT rc)
        {
            return new Rect(new Point(rc.left, rc.top), new Point(rc.right, rc.bottom));
        }
    }

    internal static unsafe class TrcWrapper
    {
        private static int Wrap(int inx, int count)
        {
            return ((inx % count) + count) % count;
        }

        public static int TraceSegColor(TraceStruct* trc, int inx)
        {
            return trc->nSegColors > 0 ? trc->rgbSeg[Wrap(inx, trc->nSegColors)] : 0;
        }

        public static int TraceGetBarColorLength(TraceStruct* trc)
        {
            return trc->nBarColors;
        }

        public static void TraceGetBarColorArr(TraceStruct* trc, int* colors, int len)
        {
            for (int i = 0; i < len && i < trc->nBarColors; i++)
            {
                colors[i] = trc->rgbBar[i];
            }
        }

        public static int TraceGetSegColorLength(TraceStruct* trc)
        {
            return trc->nSegColors;
        }

        public static void TraceGetSegColorArr(TraceStruct* trc, int* colors, int len)
        {
            for (int i = 0; i < len && i < trc->nSegColors; i++)
            {
                colors[i] = trc->rgbSeg[i];
            }
        }

        /// <summary>
        /// A pen's width in pixels: its width in tenths, scaled, at least 1.
        /// </summary>
        public static int getDrawPenTypeWidth(TraceStruct* trc, int iTrc, PEN_TYPE penType)
        {
            int tenths;
            switch (penType)
            {
                case PEN_TYPE.PEN_TYPE_GRID:
                    tenths = trc->lineWidth_Grid;
                    break;
                case PEN_TYPE.PEN_TYPE_BOX:
                    tenths = trc->lineWidthBox_Grid;
                    break;
                default:
                    tenths = trc->nLineWidths > 0 ? trc->lineWidth[Wrap(iTrc, trc->nLineWidths)] : 10;
                    break;
            }
            return Math.Max(1, (int) Math.Round(tenths / 10.0 * trc->Scale));
        }

        public static string[] CArr2StringArr(_bstr_t* texts)
        {
            string[] result = new string[GridText.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new string(bstrToString(texts + i));
            }
            return result;
        }

        public static char* bstrToString(_bstr_t* bstr)
        {
            return *(char**) Module1.afn(bstr);
        }

        /// <summary>
        /// Replaces the string a _bstr_t holds; null or empty leaves it empty.
        /// </summary>
        public static void stringToBstr(_bstr_t* bstr, string value)
        {
            if (bstr->m_Data != null)
            {
                Module1.memfree(bstr->m_Data->m_wstr);
                Module1.memfree(bstr->m_Data);
                bstr->m_Data = null;
            }
            if (!string.IsNullOrEmpty(value))
            {
                Data_t* data = (Data_t*) Module1.memalloc(sizeof(Data_t));
                data->m_wstr = (char*) Module1.memalloc((value.Length + 1) * sizeof(char));
                for (int i = 0; i < value.Length; i++)
                {
                    data->m_wstr[i] = value[i];
                }
                data->m_RefCount = 1;
                bstr->m_Data = data;
            }
        }

        private static bool InRect(int x, int y, int left, int top, int right, int bottom)
        {
            return x >= left && x < right && y >= top && y < bottom;
        }

        public static bool TraceInGrid(TraceStruct* trc, int x, int y)
        {
            return InRect(x, y, trc->graphRect.left, trc->graphRect.top, trc->graphRect.right, trc->graphRect.bottom);
        }

        public static bool TraceInData(TraceStruct* trc, int x, int y)
        {
            return InRect(x, y, trc->dataPerim.left, trc->dataPerim.top, trc->dataPerim.right, trc->dataPerim.bottom);
        }

        #region Text windows

        /// <summary>
        /// Windows marked between the start and the end of a group become one window of the
        /// group's type.
        /// </summary>
        public static void startTextGroup(TraceStruct* trc, TEXT_TYPE textType)
        {
            trc->anTextActive = (int) textType;
            trc->textGroupStart = trc->nText;
        }

        public static void endTextGroup(TraceStruct* trc)
        {
            int start = trc->textGroupStart;
            if (trc->anTextActive != 0 && trc->nText > start)
            {
                TEXT_BLOCK group = trc->rText[start];
                group.textType = trc->anTextActive;
                for (int i = start + 1; i < trc->nText; i++)
                {
                    group.rc.left = Math.Min(group.rc.left, trc->rText[i].rc.left);
                    group.rc.top = Math.Min(group.rc.top, trc->rText[i].rc.top);
                    group.rc.right = Math.Max(group.rc.right, trc->rText[i].rc.right);
                    group.rc.bottom = Math.Max(group.rc.bottom, trc->rText[i].rc.bottom);
                }
                group.leftTop.x = group.rc.left;
                group.leftTop.y = group.rc.top;
                trc->nText = start;
                RemoveText(trc, (TEXT_TYPE) group.textType);
                AddText(trc, group);
            }
            trc->anTextActive = 0;
        }

        /// <summary>
        /// Records where a text of that type is drawn; outside a group it replaces the text's
        /// earlier window. An empty rectangle is not recorded.
        /// </summary>
        public static bool markTextWindow(TraceStruct* trc, TEXT_TYPE textType, short left, short right, short top, short bottom)
        {
            if (right <= left || bottom <= top)
            {
                return false;
            }
            if (trc->anTextActive == 0)
            {
                RemoveText(trc, textType);
            }
            TEXT_BLOCK block = new TEXT_BLOCK();
            block.textType = (int) textType;
            block.rc.left = left;
            block.rc.top = top;
            block.rc.right = right;
            block.rc.bottom = bottom;
            block.leftTop.x = left;
            block.leftTop.y = top;
            AddText(trc, block);
            return true;
        }

        public static TEXT_BLOCK* ptInTextWindow(TraceStruct* trc, short x, short y)
        {
            for (int i = trc->nText - 1; i >= 0; i--)
            {
                tagRECT rc = trc->rText[i].rc;
                if (InRect(x, y, rc.left, rc.top, rc.right, rc.bottom))
                {
                    return trc->rText + i;
                }
            }
            return null;
        }

        public static TEXT_BLOCK* findText(TraceStruct* trc, TEXT_TYPE textType)
        {
            for (int i = 0; i < trc->nText; i++)
            {
                if (trc->rText[i].textType == (int) textType)
                {
                    return trc->rText + i;
                }
            }
            return null;
        }

        private static void RemoveText(TraceStruct* trc, TEXT_TYPE textType)
        {
            int kept = 0;
            for (int i = 0; i < trc->nText; i++)
            {
                if (trc->rText[i].textType != (int) textType || (trc->anTextActive != 0 && i >= trc->textGroupStart))
                {
                    trc->rText[kept++] = trc->rText[i];
                }
            }
            if (trc->anTextActive != 0)
            {
                trc->textGroupStart -= trc->nText - kept;
            }
            trc->nText = kept;
        }

        private static void AddText(TraceStruct* trc, TEXT_BLOCK block)
        {
            TEXT_BLOCK* table = (TEXT_BLOCK*) Module1.memalloc((trc->nText + 1) * sizeof(TEXT_BLOCK));
            for (int i = 0; i < trc->nText; i++)
            {
                table[i] = trc->rText[i];
            }
            table[trc->nText] = block;
            Module1.memfree(trc->rText);
            trc->rText = table;
            trc->nText++;
        }

        #endregion
    }
}
