// Stand-in for the outside EVRELIO.SNETFACE WPF libraries: the screen canvas and the screen
// elements ("viscons") built from their stored parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EVRELIO.SNETFACE.SNETFaceFramework;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Interfaces;

namespace EVRELIO.SNETFACE.PLVisualIcons.VisconBase
{
    /// <summary>Global state of the screen elements.</summary>
    public static class VisconParameterBase
    {
        /// <summary>True while screens are edited, false while they run.</summary>
        public static bool IsEditMode { get; set; } = true;
    }
}

namespace EVRELIO.SNETFACE.SNETFaceFramework
{
    /// <summary>The canvas that holds a screen's elements.</summary>
    public class IfFaceWPFCanvas : Canvas
    {
    }
}

namespace EVRELIO.SNETFACE.PLVisualIcons.VisconSNETFaceBase
{
    /// <summary>The base of the running screen elements.</summary>
    public abstract class VisconControlIfFaceBase : ContentControl, IRunViscon, IViscon
    {
        private readonly long _ScreenId;

        protected VisconControlIfFaceBase(VisconParameter parameter, long screenId)
        {
            Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
            _ScreenId = screenId;
        }

        /// <summary>The element's stored parameters.</summary>
        protected VisconParameter Parameter { get; }

        /// <summary>Returns the id of the screen the element belongs to.</summary>
        public long GetScreenID()
        {
            return _ScreenId;
        }

        /// <summary>Sets Canvas.Left/Top, Width and Height from the parameters.</summary>
        public virtual void SetDeserializedParameterToRunViscon()
        {
            Canvas.SetLeft(this, Parameter.Left);
            Canvas.SetTop(this, Parameter.Top);
            Width = Parameter.Width;
            Height = Parameter.Height;
        }

        /// <summary>Returns the element's position on its canvas.</summary>
        public VisconPosition GetVisconPosition()
        {
            return new VisconPosition { Left = Canvas.GetLeft(this), Top = Canvas.GetTop(this) };
        }

        /// <summary>Returns the contained elements; none here.</summary>
        public virtual IEnumerable<IRunViscon> GetContentViscons()
        {
            return Enumerable.Empty<IRunViscon>();
        }

        /// <summary>Creates the element for the parameters: "Container" gives a container, anything else a text.</summary>
        public static VisconControlIfFaceBase Create(VisconParameter parameter, long screenId)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (string.Equals(parameter.Type, "Container", StringComparison.Ordinal))
            {
                return new ContainerViscon(parameter, screenId);
            }

            return new TextViscon(parameter, screenId);
        }
    }

    /// <summary>A screen element showing a text.</summary>
    public class TextViscon : VisconControlIfFaceBase
    {
        private readonly TextBlock _TextBlock = new TextBlock();

        public TextViscon(VisconParameter parameter, long screenId)
            : base(parameter, screenId)
        {
            Content = _TextBlock;
        }

        /// <summary>Sets position and size, and shows the parameter's text.</summary>
        public override void SetDeserializedParameterToRunViscon()
        {
            base.SetDeserializedParameterToRunViscon();
            _TextBlock.Text = Parameter.Text;
        }
    }

    /// <summary>A screen element holding a canvas with child elements.</summary>
    public class ContainerViscon : VisconControlIfFaceBase, IContainerViscon
    {
        private readonly IfFaceWPFCanvas _Canvas = new IfFaceWPFCanvas();
        private readonly List<IRunViscon> _Children;

        /// <summary>Creates the container and its child elements (which the caller adds to the canvas).</summary>
        public ContainerViscon(VisconParameter parameter, long screenId)
            : base(parameter, screenId)
        {
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = _Canvas };
            _Children = (parameter.Children ?? new List<VisconParameter>())
                .Where(child => child != null)
                .Select(child => (IRunViscon)Create(child, screenId))
                .ToList();
        }

        /// <summary>Returns the child elements.</summary>
        public override IEnumerable<IRunViscon> GetContentViscons()
        {
            return _Children.AsReadOnly();
        }

        /// <summary>Returns the canvas the children go on.</summary>
        public object GetChildIfFaceCanvas()
        {
            return _Canvas;
        }
    }
}
