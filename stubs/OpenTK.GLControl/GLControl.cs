// Stand-in for the OpenTK.GLControl package, which no registry here serves: a Windows Forms
// control that owns an OpenGL context on its own window, with only the members Triangle calls.
using System;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private IWindowInfo windowInfo;
        private GraphicsContext context;

        public GLControl()
        {
            // The host paints the whole viewport again after each resize.
            ResizeRedraw = true;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Windows Forms is a third-party toolkit to OpenTK, so OpenTK must set itself up first.
            Toolkit.Init();
            windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
            context = new GraphicsContext(GraphicsMode.Default, windowInfo);
            context.MakeCurrent(windowInfo);
            context.LoadAll();
        }

        public void MakeCurrent()
        {
            // Callers may come before the host shows the control, when it has no window yet.
            if (!IsHandleCreated)
            {
                CreateControl();
            }
            context.MakeCurrent(windowInfo);
        }

        public void SwapBuffers()
        {
            context.SwapBuffers();
        }
    }
}
