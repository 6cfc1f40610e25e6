/*
 * Splits a form into vertically stacked pages of fixed height, keeping a list of FormPage objects
 * and a current index that the navigation methods move. ToNextPage creates each page on first
 * visit, starting where the previous page ends.
 */
using System;
using System.Windows.Forms;
using Evnorio.Smcl.GUI.Layout;
using System.Collections;
using System.Drawing;
namespace Evnorio.Smcl.GUI.Layout
{
	/// <summary>
	/// отвечает за разбитие на страницы 
	/// </summary>
	public class PageParams
	{
		
		public PageParams(int pageSize) 
		{	
			Pages = new ArrayList();
			maxPageSizeInPixels = pageSize;
			// Clear runs after Pages and maxPageSizeInPixels are set because it builds the first
			// page from them.
			Clear();
		}

		public PageParams() : this(32000)
		{
			
		}

		public void Clear() 
		{
			Pages.Clear();
			currentPage = 0;
			FormPage page = new FormPage();
			page.AdjustSize(0, maxPageSizeInPixels);
			Pages.Add(page);
		}

		public Rectangle PageArea 
		{
			get
			{
				if ((currentPage >= 0)&&(currentPage < Pages.Count))
				{
					return ((FormPage)(Pages[currentPage])).PageArea;
				}
				else
				{
					return new Rectangle(0, 0, 0, 0);
				}
			}
		}

		public int PageNumber
		{
			get
			{
				return currentPage;
			}
		}

		public FormPage ToFirstPage() 
		{
			currentPage = 0;
			FormPage curr = (FormPage)Pages[currentPage];
			return curr;
		}

		public FormPage ToPrevPage() 
		{
			if (currentPage > 0) 
			{
				currentPage--;
			}
			FormPage curr = (FormPage)Pages[currentPage];
			return curr;
		}
		
		public FormPage ToNextPage()
		{
			// Example: with a page size of 1000, page 0 spans 0 to 1000, so page 1 is created
			// starting at Y 1000.
			int prevY = PageArea.Bottom;  
			currentPage++;
			FormPage curr = null;
			if (currentPage == Pages.Count) 
			{
				curr = new FormPage();
				curr.Move(-1, prevY);
				curr.AdjustSize(0, maxPageSizeInPixels);
				Pages.Add(curr);
			} 
			else 
			{
				curr = (FormPage)Pages[currentPage];
			}
			return curr;
		}

		public int GetPageIndexByPixelPos(int nPosInPixels)
		{
		    for(int i = 0; i < Pages.Count; i++)
			{
			    FormPage fp = (FormPage)Pages[i];
				if (nPosInPixels >= fp.PageArea.Y)
				{
					if ( nPosInPixels  < (fp.PageArea.Y + fp.PageArea.Height))
					{
						return i;
					}
				}
			}
			// Gives the first page containing the position, or -1 if none does.
			return -1;
		}
		
		private ArrayList Pages;
		
		public int maxPageSizeInPixels;
		
		public int currentPage;
	}


}
