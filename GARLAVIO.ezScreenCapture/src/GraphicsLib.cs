using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace GARLAVIO.ezScreenCapture
{
	internal class GraphicsLib
	{
		/// <summary>
		/// A ColorMatrix multiplies a row vector (R,G,B,A,1), so the last row is an offset added to
		/// each channel. Here R, G and B are each scaled by value. For example, 0.5 turns a channel
		/// value of 0.8 into 0.4, plus the 0.001 offset.
		/// </summary>
		internal static ColorMatrix ColorMatrixContrast(float value)
		{
			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {value, 0, 0, 0, 0},
			 new float[] {0, value, 0, 0, 0},
			 new float[] {0, 0, value, 0, 0},
			 new float[] {0, 0, 0, 1, 0},
			 new float[] {0.001f, 0.001f, 0.001f, 0, 1}});

			return colorMatrix;
		}

		/// <summary>
		/// This adds value to R, G and B on a 0..1 scale. For example, 0.8 lifts a channel value of
		/// 0.1 to 0.9, and results are clamped at 1.
		/// </summary>
		internal static ColorMatrix ColorMatrixBrightness(float value)
		{
			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {1, 0, 0, 0, 0},
			 new float[] {0, 1, 0, 0, 0},
			 new float[] {0, 0, 1, 0, 0},
			 new float[] {0, 0, 0, 1, 0},
			 new float[] {value, value, value, 1, 1}});

			return colorMatrix;
		}

		/// <summary>
		/// Each output channel becomes .3R + .59G + .11B. The weights sum to 1, so white stays
		/// white.
		/// </summary>
		internal static ColorMatrix ColorMatrixGrayScale()
		{
			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {.3f, .3f, .3f, 0, 0},
			 new float[] {.59f, .59f, .59f, 0, 0},
			 new float[] {.11f, .11f, .11f, 0, 0},
			 new float[] {0, 0, 0, 1, 0},
			 new float[] {0, 0, 0, 0, 1}});

			return colorMatrix;
		}

		internal static ColorMatrix ColorMatrixColorAdjust(float red, float green, float blue, float alpha)
		{
			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {1, 0, 0, 0, 0},
			 new float[] {0, 1, 0, 0, 0},
			 new float[] {0, 0, 1, 0, 0},
			 new float[] {0, 0, 0, 1, 0},
			 new float[] {red, green, blue, alpha, 1}});

			return colorMatrix;
		}

		internal static ColorMatrix ColorMatrixColorIntensity(float red, float green, float blue, float alpha)
		{
			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {red, 0, 0, 0, 0},
			 new float[] {0, green, 0, 0, 0},
			 new float[] {0, 0, blue, 0, 0},
			 new float[] {0, 0, 0, alpha, 0},
			 new float[] {0, 0, 0, 0, 1}});

			return colorMatrix;
		}	

		internal static ColorMatrix ColorMatrixInvert()
		{
			// A new ColorMatrix starts as the identity; each RGB channel becomes 1 - x on the 0..1 scale.
			ColorMatrix colorMatrix = new ColorMatrix();
			colorMatrix.Matrix00 = -1.0f;
			colorMatrix.Matrix11 = -1.0f;
			colorMatrix.Matrix22 = -1.0f;
			colorMatrix.Matrix40 = colorMatrix.Matrix41 = colorMatrix.Matrix42 = 1.0f;
			return colorMatrix;
		}

		/// <summary>
		/// Applies a supplied color matrix
		/// </summary>
		internal static void ApplyMatrixToBitmap(Bitmap bmp, ColorMatrix colorMatrix)
		{
			// A null bitmap is ignored rather than raising an error.
			if (bmp==null) return;
			Graphics g = Graphics.FromImage(bmp);
			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.SetColorMatrix(colorMatrix);
			// The bitmap is drawn onto itself through the matrix, so the pixels change in place.
			g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, imageAttributes);
			g.Dispose();
			imageAttributes.Dispose();
		}

		internal static void BitmapContrast(Bitmap bmp, float value)
		{
			Graphics g = Graphics.FromImage(bmp);
			ImageAttributes imageAttributes = new ImageAttributes();

			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {value, 0, 0, 0, 0},
			 new float[] {0, value, 0, 0, 0},
			 new float[] {0, 0, value, 0, 0},
			 new float[] {0, 0, 0, 1, 0},
			 new float[] {0.001f, 0.001f, 0.001f, 0, 1}});

			imageAttributes.SetColorMatrix(colorMatrix);
			g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, imageAttributes);
			g.Dispose();
			imageAttributes.Dispose();
		}

		internal static void BitmapBrightness(Bitmap bmp, float value)
		{
			Graphics g = Graphics.FromImage(bmp);
			ImageAttributes imageAttributes = new ImageAttributes();

			ColorMatrix colorMatrix = new ColorMatrix(new float[][] 
			{new float[] {1, 0, 0, 0, 0},
			 new float[] {0, 1, 0, 0, 0},
			 new float[] {0, 0, 1, 0, 0},
			 new float[] {0, 0, 0, 1, 0},
			 new float[] {value, value, value, 1, 1}});

			imageAttributes.SetColorMatrix(colorMatrix);
			g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, imageAttributes);
			g.Dispose();
			imageAttributes.Dispose();
		}

		/// <summary>
		/// This computes result[row,col] = sum of f2[row,i] * f1[i,col], the product f2·f1. For row
		/// vectors, this applies f2 first and then f1.
		/// </summary>
		internal static ColorMatrix MultiplyMatrix(ColorMatrix f1, ColorMatrix f2)
		{
			ColorMatrix result = new ColorMatrix();
			int n = 5;
			float[] column = new float[n];

			for (int col = 0; col < n; col++) 
			{
				for (int row = 0; row < n; row++) 
				{
					column[row] = f1[row, col];
				}

				for (int row = 0; row < n; row++) 
				{
					float s = 0;
					for (int i = 0; i < n; i++) 
					{
						s += f2[row, i] * column[i];
					}
					result[row, col] = s;
				}
			}	
			return result;
		}

		internal static void HideTaskBar()
		{
			//Hide the task bar since it obscures the first row of the desktop
			//and gets captured on the bitmap
			IntPtr hwndTask;
			hwndTask = User32.FindWindow("Shell_TrayWnd", "");
			// A zero handle means the taskbar window was not found.
			if (hwndTask != IntPtr.Zero)
			{
				// ShowWindow with 0 hides the window; ShowTaskBar passes 5 to show it again.
				User32.ShowWindow(hwndTask.ToInt32(), 0);
			}
		}

		internal static void ShowTaskBar()
		{
			IntPtr hwndTask;
			hwndTask = User32.FindWindow("Shell_TrayWnd", "");
			if (hwndTask != IntPtr.Zero)
			{
				User32.ShowWindow(hwndTask.ToInt32(), 5);
			}
		}
	}
}
