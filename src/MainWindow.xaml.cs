/*
 * Draws one red triangle with OpenGL through OpenTK on a render canvas hosted inside this WPF
 * window. When the canvas loads, it compiles and links two shaders, uploads three vertices and
 * binds them to the shader's a_Position attribute. Any failure appends a message to info.txt and
 * leaves canDraw false. Each paint sets the viewport, clears to the background color, draws if
 * allowed and swaps buffers. The button changes the clear color and asks the canvas to repaint.
 */
using System;
using System.IO;
using System.Windows;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Triangle
{
    public partial class MainWindow : Window
    {
        private int program;
        private int vertexCount;
        private Color4 backgroundColor = Color4.Black;
        private string infoFileName = "info.txt";
        private string vShaderSource =
            "#version 330\n" +
            "in vec4 a_Position;\n" +
            "void main() {\n" +
            "gl_Position = a_Position;\n" +
            "}\n";
        private string fShaderSource =
            "#version 330\n" +
            "out vec4 outColor;\n" +
            "void main() {\n" +
            "outColor = vec4(1.0, 0.0, 0.0, 1.0);\n" +
            "}\n";
        private bool canDraw = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void WindowsFormsHost_Initialized(object sender, EventArgs e)
        {
            // The canvas's GL context must be current before the load handler runs, so that every
            // GL call below acts on it.
            renderCanvas.MakeCurrent();
        }

        private void renderCanvas_Load(object sender, EventArgs e)
        {
            // Start every run with an empty log
            if (File.Exists(infoFileName))
            {
                File.WriteAllText(infoFileName, "");
            }

            // The program must be linked and in use first, because InitVertexBuffers looks up
            // a_Position in this program.
            if (!InitShaders(vShaderSource, fShaderSource, out program))
            {
                File.AppendAllText(infoFileName, "Failed to intialize shaders");
                return;
            }

            // A negative count is the failure signal from InitVertexBuffers.
            vertexCount = InitVertexBuffers();
            if (vertexCount < 0)
            {
                File.AppendAllText(infoFileName, "Failed to set the vertex information");
                return;
            }

            GL.ClearColor(backgroundColor);
            // canDraw is set only when both setup steps succeed, so after a failure Paint still
            // clears and swaps but never issues DrawArrays.
            canDraw = true;
        }

        private int InitVertexBuffers()
        {
            // Three x,y pairs in clip space. The six floats take 6 × 4 = 24 bytes in the buffer.
            float[] vertices = new float[]
            {
                0f, 0.5f,
                -0.5f, -0.5f,
                0.5f, -0.5f
            };
            int vertexCount = 3;

            int vertexBuffer;
            GL.GenBuffers(1, out vertexBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);
            GL.BufferData<float>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length * sizeof(float)), vertices, BufferUsageHint.StaticDraw);

            // GetAttribLocation returns -1 when the linked program has no active a_Position.
            int positionLocation = GL.GetAttribLocation(program, "a_Position");
            if (positionLocation < 0)
            {
                File.AppendAllText(infoFileName, "Failed to get the storage location of a_Position");
                return -1;
            }

            // Two floats per vertex, read from the buffer bound just above, with stride 0 meaning
            // tightly packed at 8 bytes per vertex. The shader's vec4 gets z = 0 and w = 1 by
            // default.
            GL.VertexAttribPointer(positionLocation, 2, VertexAttribPointerType.Float, false, 0, 0);
            GL.EnableVertexAttribArray(positionLocation);

            return vertexCount;
        }

        private void renderCanvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // The viewport is reset from the canvas size on every paint, so drawing follows the
            // canvas's current dimensions.
            GL.Viewport(0, 0, renderCanvas.Width, renderCanvas.Height);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            Draw();

            GL.Flush();
            renderCanvas.SwapBuffers();
        }

        private void Draw()
        {
            // The guard skips drawing when load setup failed, so no draw call runs against a
            // missing program or buffer.
            if (!canDraw) return;

            DrawTriangle();
        }

        private void DrawTriangle()
        {
            GL.DrawArrays(PrimitiveType.Triangles, 0, vertexCount);
        }

        private void SetBackgroundColor(Color4 color)
        {
            backgroundColor = color;
            // The clear color is GL state, so it is set again here. Invalidate then triggers a
            // Paint that clears with the new color.
            GL.ClearColor(backgroundColor);
            renderCanvas.Invalidate();
        }

        private void SetBackgroundColorButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog())
            {
                if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The dialog's System.Drawing color is converted to Color4 on this call.
                    SetBackgroundColor(colorDialog.Color);
                }
            }
        }

        private bool InitShaders(string vShader, string fShader, out int program)
        {
            program = CreateProgram(vShader, fShader);
            // A zero handle means CreateProgram failed; its reason is already in the log.
            if (program == 0)
            {
                File.AppendAllText(infoFileName, "Failed to create program");
                return false;
            }

            GL.UseProgram(program);
            return true;
        }

        private int CreateProgram(string vShader, string fShader)
        {
            int vertexShader = LoadShader(ShaderType.VertexShader, vShader);
            int fragmentShader = LoadShader(ShaderType.FragmentShader, fShader);
            if (vertexShader == 0 || fragmentShader == 0)
            {
                return 0;
            }

            int newProgram = GL.CreateProgram();
            if (newProgram == 0)
            {
                return 0;
            }

            GL.AttachShader(newProgram, vertexShader);
            GL.AttachShader(newProgram, fragmentShader);
            GL.LinkProgram(newProgram);

            int linked;
            // A zero link status means failure. The info log is recorded, then the program and
            // both shaders are deleted.
            GL.GetProgram(newProgram, GetProgramParameterName.LinkStatus, out linked);
            if (linked == 0)
            {
                string error = string.Format("Failed to link program: {0}", GL.GetProgramInfoLog(newProgram));
                File.AppendAllText(infoFileName, error);
                GL.DeleteProgram(newProgram);
                GL.DeleteShader(vertexShader);
                GL.DeleteShader(fragmentShader);
                return 0;
            }

            return newProgram;
        }

        private int LoadShader(ShaderType shaderType, string shaderSource)
        {
            int shader = GL.CreateShader(shaderType);
            if (shader == 0)
            {
                File.AppendAllText(infoFileName, "Unable to create shader");
                return 0;
            }

            GL.ShaderSource(shader, shaderSource);
            GL.CompileShader(shader);

            int compiled;
            // A zero compile status means failure. The log entry names the shader type and
            // compiler message, and the handle is freed.
            GL.GetShader(shader, ShaderParameter.CompileStatus, out compiled);
            if (compiled == 0)
            {
                string error = string.Format("Failed to compile {0} shader: {1}", shaderType.ToString(), GL.GetShaderInfoLog(shader));
                File.AppendAllText(infoFileName, error);
                GL.DeleteShader(shader);
                return 0;
            }

            return shader;
        }
    }
}
