// Stand-in for PlasticGui: a table column's name, width, how its cells are rendered and how its values compare.
using System.Collections.Generic;

namespace PlasticGui
{
    public class PlasticTableColumn
    {
        public string Name { get { return mName; } }
        public int Width { get { return mWidth; } }
        public Render RenderMode { get { return mRenderMode; } }
        public Avalonia.Controls.Control HeaderContent { get { return mHeaderContent; } }

        public PlasticTableColumn(string name, int width, Render renderMode)
        {
            mName = name;
            mWidth = width;
            mRenderMode = renderMode;
        }

        public PlasticTableColumn(
            string name, int width, Alignment alignment, Render renderMode, Render headerRenderMode)
            : this(name, width, renderMode)
        {
        }

        public PlasticTableColumn(string name, int width, Render[] cellRenderModes)
            : this(name, width, cellRenderModes[cellRenderModes.Length - 1])
        {
        }

        public PlasticTableColumn(string name, int width, Avalonia.Controls.Control headerContent, Render renderMode)
            : this(name, width, renderMode)
        {
            mHeaderContent = headerContent;
        }

        public static List<string> GetColumnNames(PlasticTableColumn[] columns)
        {
            List<string> result = new List<string>();

            foreach (PlasticTableColumn column in columns)
                result.Add(column.Name);

            return result;
        }

        public enum Render
        {
            String,
            Number,
            Custom,
            IconText,
            Icon_text_description = IconText,
            TextFormatted,
            Visible,
            Text,
            IconAndText,
            ReviewIcons,
            RightAligned,
            TextWithOwnerIcon,
            Fixed = Text,
            Icon,
            HighlightText,
            Badge,
            CheckBox,
            Right,
            ItemIcon,
            ImageAndText,
            LEFT,
            CENTER,
            RIGHT,
            FITTING_TEXT_WITH_FULLPATH_IN_TOOLTIP,
            PLASTIC_TABLE_CELL_WITH_IMAGE_AND_OVERLAY,
            NORMAL_TEXT,
            NoWrap,
            ColoredStatus,
            SecurityMembersName,
            SecurityMember
        }

        public enum Alignment
        {
            Left
        }

        public enum Type
        {
            String,
            Integer,
            DateTime,
            ImageAndText,
            Status,
            Double,
            PATH,
            STATUS,
            NUMERIC,
            DATE,
            Object = String,
            LocalDateTime = DateTime,
            Text = String,
            Numerical = Integer,
            Number = Integer,
            Size = Integer,
            Date = DateTime,
            RightAligned = String,
            STRING = String,
            SecurityMembersName = String,
            SecurityMember = String
        }

        readonly string mName;
        readonly int mWidth;
        readonly Render mRenderMode;
        readonly Avalonia.Controls.Control mHeaderContent;
    }
}
