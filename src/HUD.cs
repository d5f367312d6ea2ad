/*
 * Draws one textured square through a custom effect at a window-pixel position, passing health and
 * energy ratios to the effect for a per-player gauge. init must run once before draw. It builds a
 * camera and an orthographic projection sized to the window, loads the effect, fills the
 * four-vertex quad and its six indices, and uploads the fixed effect parameters. draw then sets
 * only the world matrix and the two ratios before issuing the two triangles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MirrorMatch
{
    class HUD
    {
        Vector3 mCircleCenter;
        Vector3 mRightPoint;
        float outerHealthRadius;
        float innerHealthRadius;
        float outerEnergyRadius;
        float innerEnergyRadius;

        GraphicsDevice mGraphicsDevice;
        VertexBuffer mVertexBuffer;
        IndexBuffer mIndexBuffer;
        VertexPositionTexture[] vertexData;
        int[] indices;
        Effect mFX;

        Matrix view;
        Matrix proj;


        public void init(int windowWidth, int windowHeight, int size)
        {
            // The camera sits at z = 3 above the window's center with Y negated, so a screen point
            // (x, y), with y growing downward, lands at world (x, -y); draw negates Y to match.
            this.view = Matrix.CreateLookAt(new Vector3(windowWidth / 2, -windowHeight / 2, 3),
                    new Vector3(windowWidth / 2, -windowHeight / 2, 0),
                    new Vector3(0, 1, 0));
            // Width and height equal the window size, so one world unit spans one pixel.
            this.proj = Matrix.CreateOrthographic(windowWidth, windowHeight, 0.1f, 100.0f);
            this.mGraphicsDevice = MirrorMatch.Instance.GraphicsDevice;
            this.mFX = MirrorMatch.Instance.Content.Load<Effect>("3D/hudFx");

            // Corners of a square with half-width size centered on the origin; Player passes 40,
            // giving an 80-by-80 quad before scaling.
            this.vertexData = new VertexPositionTexture[4];
            this.vertexData[0] = new VertexPositionTexture();
            this.vertexData[0].Position = new Vector3(-size, size, 0);
            this.vertexData[0].TextureCoordinate = new Vector2(0, 0);

            this.vertexData[1] = new VertexPositionTexture();
            this.vertexData[1].Position = new Vector3(size, size, 0);
            this.vertexData[1].TextureCoordinate = new Vector2(1, 0);

            this.vertexData[2] = new VertexPositionTexture();
            this.vertexData[2].Position = new Vector3(-size, -size, 0);
            this.vertexData[2].TextureCoordinate = new Vector2(0, 1);

            this.vertexData[3] = new VertexPositionTexture();
            this.vertexData[3].Position = new Vector3(size, -size, 0);
            this.vertexData[3].TextureCoordinate = new Vector2(1, 1);
            
            this.mVertexBuffer = new VertexBuffer(this.mGraphicsDevice, typeof(VertexPositionTexture), 4, BufferUsage.None);
            this.mVertexBuffer.SetData<VertexPositionTexture>(this.vertexData);
            this.indices = new int[6];

            // Two triangles, (0,1,2) and (2,1,3), share the 1–2 diagonal and together cover the
            // quad.
            this.indices[0] = 0;
            this.indices[1] = 1;
            this.indices[2] = 2;
            this.indices[3] = 2;
            this.indices[4] = 1;
            this.indices[5] = 3;

            this.mCircleCenter = new Vector3(0, 0, 0);
            this.mRightPoint = new Vector3(1, 0, 0);

            this.mFX.Parameters["View"].SetValue(this.view);
            this.mFX.Parameters["Proj"].SetValue(this.proj);
            this.mFX.Parameters["gCircleCenter"].SetValue(this.mCircleCenter);
            this.mFX.Parameters["gRightPoint"].SetValue(this.mRightPoint);

        }

        public void draw(Vector2 position, float scalingFactor, float healthRatio, float energyRatio)
        {
            // The translation is multiplied by the scale as well, so the position is scaled along
            // with the quad: position (100, 50) with scalingFactor 2 puts the center at (200,
            // -100) and the corners 80 units out on each axis.
            Matrix world = Matrix.CreateWorld(new Vector3(position.X, -position.Y, 0), new Vector3(0, 0, -1), new Vector3(0, 1, 0));
            world = world * Matrix.CreateScale(scalingFactor);
            this.mFX.Parameters["World"].SetValue(world);
            this.mFX.Parameters["healthRatio"].SetValue(healthRatio);
            this.mFX.Parameters["energyRatio"].SetValue(energyRatio);



            this.mGraphicsDevice.SetVertexBuffer(mVertexBuffer);

            this.mFX.CurrentTechnique.Passes[0].Apply();
            this.mGraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexData, 0, 4, indices, 0, 2);

        }
    }
}
