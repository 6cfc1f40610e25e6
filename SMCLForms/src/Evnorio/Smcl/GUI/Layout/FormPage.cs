/*
 * Describes one page as a rectangle in form coordinates, by default at origin 0,0 and 32000 by
 * 32000; PageParams stacks these pages vertically.
 */
using System.Windows.Forms;
using Evnorio.Smcl.GUI.Layout;
using System.Drawing;
namespace Evnorio.Smcl.GUI.Layout
{
	/// <summary>
	/// отдельная страница формы в пределах ее высoты
	/// </summary>
	public class FormPage
	{
		public FormPage()
		{
			yStartPos = 0;
			height = 32000; 
			xStartPos = 0;
			width = 32000;
		}

		public Rectangle PageArea
		{
			get 
			{ 
				return new Rectangle(xStartPos, yStartPos, width, height);
			}
		}
		

		public void Move(int xPos, int yPos)
		{
			// A negative argument leaves that coordinate unchanged, so Move(-1, y) shifts the page
			// only vertically.
			if (xPos >= 0)
			{
				xStartPos = xPos;
			}
			if (yPos >= 0)
			{
				yStartPos = yPos;
			}
		}

		public void AdjustSize(int newWidth, int newHeight)
		{
			if (newWidth > 0)
			{
				width = newWidth;
			}
			if (newHeight > 0)
			{
				height = newHeight;
			}
		}
		
		private int yStartPos;
		private int height;
		private int xStartPos;
		private int width;
	}
}
