using System;

namespace Mivoza.Pdf.Render.NetStandard
{

	#region AA Scanline clip line

	/// <summary>
	/// Pool of cells chained through categoryDisposed. firstCell is a head that is never handed
	/// out. Rewind rewinds the pool so the chain is reused instead of reallocated, and cells
	/// handed out before a rewind are then overwritten.
	/// </summary>
	internal class CellPool
	{

		#region Variables

		private CoverageCell firstCell;
		private CoverageCell currentCell;

		#endregion

		#region Baisc functions

		internal CellPool()
		{
			this.Initialize();
		}

		internal CoverageCell NextCell(int x, int y, int cover, int area)
		{
			// Takes the cell after the current one and allocates and appends only when the chain
			// runs out.
			CoverageCell gssRcycled = this.currentCell.nextInPool;
			if(gssRcycled == null)
			{
				gssRcycled = new CoverageCell(x, y, cover, area);
				this.currentCell.nextInPool = gssRcycled;
			}
			else
			{
				gssRcycled.x = x;
				gssRcycled.y = y;
				gssRcycled.cover = cover;
				gssRcycled.area = area;
				// Clears both list links, or a reused cell would pull stale cells into new lists.
				gssRcycled.nextInRow = null;
				gssRcycled.nextAdded = null;
			}
			this.currentCell = this.currentCell.nextInPool;
			return(gssRcycled);
		}

		internal void Rewind()
		{
			//First give back dynamically allocated GSS objects
			this.currentCell = this.firstCell;
		}

		internal void Initialize()
		{
			this.firstCell = this.currentCell = new CoverageCell(CellRasterizer.MaxScanlineX, CellRasterizer.MaxScanlineX, 0, 0);
		}

		#endregion
	}

	/// <summary>
	/// One coverage cell: x is the cell x, y the cell y, cover the
	/// cover and area the doubled area. nextInRow links the next cell in the same row
	/// after sorting, nextInPool the next pool cell, and parentColor the next cell in the
	/// order added.
	/// </summary>
	internal class CoverageCell
	{

		#region Variables

		internal int x;
		internal int y;
		internal int cover;
		internal int area;
		internal CoverageCell nextInRow;
		internal CoverageCell nextInPool;
		internal CoverageCell nextAdded;

		internal CoverageCell(int x, int y, int cover, int area)
		{
			this.x = x;
			this.y = y;
			this.area = area;
			this.cover = cover;
		}

		internal void Set(int x, int y, int cover, int area)
		{
			this.x = x;
			this.y = y;
			this.area = area;
			this.cover = cover;
		}

		internal void SetPosition(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		internal void SetCoverage(int cover, int area)
		{
			this.area = area;
			this.cover = cover;
		}

		internal void AddCoverage(int cover, int area)
		{
			this.area += area;
			this.cover += cover;
		}

		#endregion
	}

	/// <summary>
	/// Coverage bytes are copied straight over the one-byte-per-pixel mask with no blending, so
	/// mask content under a span is replaced.
	/// </summary>
	internal class MaskSpanRenderer : SpanRenderer
	{
		private Mivoza.Pdf.Rendering.RenderingSurfaces.PdfGray8RenderingSurface maskSurface;

		internal MaskSpanRenderer(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfGray8RenderingSurface surface)
		{
			this.maskSurface = surface;
		}

		internal override Mivoza.Pdf.Rendering.RenderingSurfaces.IMaskRenderingSurface GetMaskSurface()
		{
			return this.maskSurface;
		}

		//Paints a clipped polygon with a solid color
		//and no AntiAliasing
		internal override void RenderSpans(Scanline scanline)
		{
			//Index in destiation
			int ts_i = scanline.Y;
			int n = scanline.GetSpanCount();
			for (int i = 1; i <= n; i++)
			{
				ScanlineSpan gss = scanline.spans[i];
				System.Buffer.BlockCopy(scanline.covers, gss.coverOffset, this.maskSurface.Bitmap, (ts_i - this.maskSurface.Bounds.Y1) * this.maskSurface.parentColor + gss.x - this.maskSurface.Bounds.X1, gss.length);
			}
		}
	}

	/// <summary>
	/// Coordinates are fixed point with 8 fraction bits, giving 256 subpixels per pixel; e.g. 640
	/// is pixel 2 at offset 128.
	/// </summary>
	internal class CellRasterizer
	{
		internal const int MaxScanlineX = 32767;
		private const int RasterShift = 8;
		private const int RasterMask = 255;
		private const int RasterModifier = 256;

		private CoverageCell currentCell;
		private CellPool cellPool;

		//Internal clipping info
		private int lastX;
		private int lastY;
		internal int minX;
		internal int minY;
		internal int maxX;
		internal int maxY;
		private bool sorted;

		//For AA Property
		private CoverageCell lastCell;
		private CoverageCell firstCell;

		private CoverageCell[] sortedRows;


		#region Initialize / Exit

		internal CellRasterizer(CellPool cellPool)
		{
			// Head of the added-order list; it holds no coverage, and FirstAddedCell returns its
			// successor.
			this.firstCell = new CoverageCell(MaxScanlineX, MaxScanlineX, 0, 0);
			this.lastCell = this.firstCell;
			this.sortedRows = null;
			this.cellPool = cellPool;

			// The start cell sits at MaxScanlineX, so the first MoveTo always opens a new
			// cell; this cell has no coverage and is never linked.
			this.currentCell = cellPool.NextCell(MaxScanlineX, MaxScanlineX, 0, 0);
			this.lastX = 0;
			this.lastY = 0;
			// Bounds start inverted so that the first SetCell sets all four; HasCells relies on
			// this.
			this.minX = Int32.MaxValue;
			this.minY = Int32.MaxValue;
			this.maxX = Int32.MinValue;
			this.maxY = Int32.MinValue;
			this.sorted = false;
		}

		internal CellRasterizer(CellRasterizer source)
		{
		}

		#endregion

		#region Properties

		internal bool IsSorted
		{
			get {return (this.sorted);}
		}

		/// Clipping Extents
		internal bool HasCells
		{
			get {return (this.minX != Int32.MaxValue);}
		}

		internal CoverageCell FirstAddedCell
		{
			get {return(this.firstCell.nextAdded);}
		}

		#endregion

		#region Support

		/// -------------------------------------------------------------
		/// Called whenever the pixel moves from one X value to another
		/// -------------------------------------------------------------
		private void SetCell(int x, int y)
		{
			//This is a check more than an optimization
			//to prevent times when x would move before y
			//moves - i.e. guarantee increasing Y order
			//if x moves and this.YMax is -2147483647 then item pushed into dumbiness
			//e.g. postitive x shift even though essenitially moving up
			//Note: will increment y by +1 -> ysrc is > this.XMax so would get un-needed xgss
			//      if XMax initalized to a value.
			//This problem is solved by having XMax = YMax = MinValue so that description instead
			//of being "I have initalized in the past this is my first k time initalizing
			//this polygon"
			//Conclusion:
			//MaxValues + MinValue allow for a first time call to behave differently (e.g if has
			//not been intialized with a minvalue). Otherwise can not tell if a gss has been
			//initalized 
			if(this.currentCell.x != x || this.currentCell.y != y)
			{
				// The cell is flushed before being replaced, or its coverage is lost. Bounds grow
				// even for cells that end up empty.
				this.AddCurrentCell();
				this.currentCell = this.cellPool.NextCell(x, y, 0, 0);

				//YMax will be yth bit point at all times
				if(x < this.minX)
				{
					this.minX = x;
				}

				if(x > this.maxX)
				{
					this.maxX = x;
				}

				if(y < this.minY)
				{
					this.minY = y;
				}

				if(y > this.maxY)
				{
					this.maxY = y;
				}
			}
		}

		/// ------------------------------------------------------------------
		/// Added Oct 06 - make uniform with non-1 sized raster routine
		/// ------------------------------------------------------------------
		private void AddCurrentCell()
		{
			// Empty cells are not linked, but their pool slot is still used.
			if((this.currentCell.area != 0 || this.currentCell.cover != 0) && this.lastCell != this.currentCell)
			{
				this.lastCell.nextAdded = this.currentCell;
				this.lastCell = this.currentCell;
			}
		}

		/// <summary>
		/// Adds one pixel row ey of an edge. x1 and x2 are full fixed-point x; y1 and y2 are
		/// subpixel offsets 0..256 inside the row. Area adds (fx1 + fx2) * dy, twice the trapezoid;
		/// e.g. fx 64 and 192 over dy 128 gives cover 128 and area 32768.
		/// </summary>
		private void RenderScanline(int ey, int x1, int y1, int x2, int y2)
		{
			//1-Pixel only
			int ey1 = x1 >> RasterShift;
			int ey2 = x2 >> RasterShift;
			int ey1_ModPSize = x1 & RasterMask;
			int ey2_ModPSize = x2 & RasterMask;
			// A horizontal piece adds no cover and only moves to the end cell.
			if(y1 == y2) //No length - nothing to do
			{
				//Special case if height still zero, only set YMax
				this.SetCell(ey2, ey);
				//No area for sure - area includes the 0.5 height factor
				return;
			}

			if(ey1 == ey2)
			{
				int len = y2 - y1;
				this.currentCell.AddCoverage(len, (ey1_ModPSize + ey2_ModPSize) * len); //(y1_ModPSize + y2_ModPSize)/2 * height * 2 

				return;
			}
			else
			{
				//---------------------
				//Case of in two scanlines
				//---------------------

				int height_height, delta;
				//if up - first add ABOVE (-ve) otherwise add BELOW
				height_height = (RasterModifier - ey1_ModPSize) * (y2 - y1); //Y len under only given for first piece
				int y1_View = RasterModifier;

				//Always increment within limits of the scanline
				int delta_i = x2 - x1;
				int delta_sign = 1;
				if(delta_i < 0)
				{
					height_height = ey1_ModPSize * (y2 - y1);
					y1_View = 0;

					delta_sign = -1;
					delta_i = -delta_i;
				}

				// Height at the first cell boundary. C# division truncates toward zero; the
				// correction turns it into a floor with mod in 0..delta_i-1.
				int len = height_height / delta_i;
				int mod = height_height % delta_i;
				if(mod < 0)
				{
					len--;
					mod += delta_i;
				}

				this.currentCell.AddCoverage(len, (ey1_ModPSize + y1_View) * len); //(y1_ModPSize + MID)/2 * (RasterModifier - ey1_ModPSize) * height * 2 

				ey1 += delta_sign;
				//Add in top cap - does not font-hint horizontally with this call
				//	*  (     )* <- top right
				//	:dddddddddd: <- middle pixel width x height = full area
				//	*  (     )* <- bottom right   
				//

				this.SetCell(ey1, ey); //Use version without modifcations
				y1 += len;


				if(ey1 != ey2)
				{
					// y1 has already moved by len, so adding len back gives the full dy; each full
					// cell gets 256 * dy / dx.
					height_height = RasterModifier * (y2 - y1 + len);
					delta = height_height / delta_i;

					int modInc = height_height % delta_i;
					if(modInc < 0)
					{
						delta--;
						modInc += delta_i;
					}

					// Error accumulator: each full cell gets delta or delta+1, so the pieces add
					// up exactly to dy and the remainder goes to the last piece.
					mod -= delta_i;

					while(ey1 != ey2)
					{
						len = delta;
						mod += modInc;
						if(mod >= 0)
						{
							mod -= delta_i;
							len++;
						}

						//NOTE: No need to have top & bottom cap since the pixel is filled completely
						//no width modifer - just height from 0..1
						this.currentCell.AddCoverage(len, RasterModifier * len); //RasterModifier / 2 * RasterModifier * len * 2

						y1 += len;

						ey1 += delta_sign;
						this.SetCell(ey1, ey);
					}
				}

				//top cap
				len = y2 - y1;
				this.currentCell.AddCoverage(len, (ey2_ModPSize + RasterModifier - y1_View) * len); //(y2_ModPSize + MID) /2*(y2_ModPSize ) * height * 2 
			}
		}

		private void RenderLine(int fromX, int fromY, int toX, int toY)
		{
			//DivOverflow
			int dxLimit = 16384 << RasterShift;

			//Some hefty Mults will be required - plus much bigger ints for error accum
			//with width * height = Max of aaPixel_Size^2 * 1/2 (for MultFix) = all within 24 bit boundry
			//Better not FPU reverse all that multing is faster...

			int dx = toX - fromX;
			// 16384 pixels in fixed point is 2^22. Keeping |dx| below that keeps 256 * dx under
			// 2^30, so the per-row products cannot overflow; longer edges are halved recursively.
			if(dx >= dxLimit || dx <= -dxLimit)
			{
				int cx = (fromX + toX) >> 1;
				int cy = (fromY + toY) >> 1;
				this.RenderLine(fromX, fromY, cx, cy);
				this.RenderLine(cx, cy, toX, toY);
				return;
			}

			//Y MAJOR Render

			int dy = toY - fromY;
			int ey1 = fromY >> RasterShift;
			int ey2 = toY >> RasterShift;
			int ey1_ModPSize = fromY & RasterMask;
			int ey2_ModPSize = toY & RasterMask;

			if(ey1 == ey2)
			{
				//Set YMax only
				this.RenderScanline(ey1, fromX, ey1_ModPSize, toX, ey2_ModPSize);
				return;
			}

			//--------------------

			int delta_sign = 1;	//sign of lateral movement
			int deltaWidth;
			int col, incr;
			int x1, x2;
			int view_x;
			int width;
			int mod, delta, modInc;

			// Vertical edge: width is twice the fractional x, folding in the area's one half (e.g.
			// fx 100 gives 200), and it stays fixed for every row.
			if(dx == 0)
			{
				//aliased case make use of vertical info, width = 0 reduces divs, hideous mods etc

				x1 = fromX >> RasterShift;
				width = (fromX - (x1 << RasterShift)) << 1;

				view_x = RasterModifier;
				if(dy < 0)
				{
					view_x = 0;
					delta_sign = -1;
				}

				col = fromX;
				//First piece - Width is zero should always be intergeral*2 with this dx info
				//		 je1_ModPSize	 je1_ModPSize
				//			|				|
				//			V				V
				//     *--------|             : area = (je1_ModPSize - 256) * (X1 * 2) * 1/2; Y len = 1 - (je1_ModPSize / 256) = 256 - y1_ModPSize
				//		 *-----------------------*
				//			 :		  :
				//	   *=======|=======* area = 0
				//	   *-------|-------:
				//			 :		  :
				//		 *-----------------------*
				//			|				|
				//		 je2_ModPSize	 je2_ModPSize
				//			V				V
				deltaWidth = view_x - ey1_ModPSize;
				// Going down, the first piece is 256 - fy1 and positive; going up, it is -fy1.
				this.currentCell.AddCoverage(deltaWidth, width * deltaWidth);

				//Up
				ey1 += delta_sign;
				this.SetCell(x1, ey1);

				//turn to positive
				deltaWidth = view_x + view_x - RasterModifier; //sum of y (remove 256 since treat as -128..128, i..e divide by half) also gets added code

				//Optimization
				//a + (b*c) = a*(1+c)
				int area_out = width * deltaWidth;

				// Every full row gets cover 256 going down or -256 going up, with area width times
				// that.
				while(ey1 != ey2)
				{
					// Each row's cell comes fresh from SetCell, so assigning equals adding.
					this.currentCell.SetCoverage(deltaWidth, area_out);

					//We now have deltaWidth = ey1_ModPSize + ey2_ModPSize
					ey1 += delta_sign;
					this.SetCell(x1, ey1);
				}

				//Note area based on length * width * 1/2 - added as (width*2) * deltalength * 1/2 = width * deltalength!

				deltaWidth = ey2_ModPSize - RasterModifier + view_x;
				// Last piece: fy2 going down, fy2 - 256 going up.
				this.currentCell.AddCoverage(deltaWidth, width * deltaWidth); //*0.5 folded into width = *2

				return;
			}
			else
			{
				//lx is the between point (where line meets the out/in line meeting points)
				//x2 is the total movement = dx,y2 = dy

				//Render the initial clipped (possibly)
				//triangle - In general there are 3 (can't be zero)
				//dy can not be == 0 here since dx != 0 - speed trap above!
				//Note that y_lov * col_1 is the Y value * width = area under the
				//triangle capped off at the left
				//(e.g. triangle with top right corner cut off)
				//  ________ Ylong
				//  :	    /    
				//cY:	  /      
				//	:  /       
				//	: /        
				// y1_ModPSize/ y1_ModPSize because our width is = 0.5 Left -> 0 right
				//  /         
				//  fromY, fromX

				int lx_num = (RasterModifier - ey1_ModPSize) * dx; //Note (dx - XMax) * 2 * MID
				deltaWidth = RasterModifier;
				//if up - first add ABOVE (-ve) otherwise add BELOW
				if(dy < 0)
				{
					// Going up, the distance to the row's top edge is fy1, and dy is made positive
					// so the floor division below stays valid.
					lx_num = ey1_ModPSize * dx; //Approxs y intersect on Left
					deltaWidth = 0;
					delta_sign = -1;
					dy = (-dy);
				}

				//Actually area = blx_num * 1/2
				col = lx_num / dy;
				mod = lx_num % dy;
				// Floor with a non-negative remainder, as in RenderScanline.
				if(mod < 0)
				{
					col--;
					mod += dy;
				}

				// x where the edge leaves the first row; e.g. fy1 64, dx 300 and dy 600 give col =
				// (192 * 300) / 600 = 96.
				x1 = fromX + col;

				this.RenderScanline(ey1, fromX, ey1_ModPSize, x1, deltaWidth);

				//Y HERE on OUT
				ey1 += delta_sign;
				this.SetCell(x1 >> RasterShift, ey1);

				if(ey1 != ey2)
				{
					// x step per full row of 256 subpixels, spread with the same error accumulator
					// so rounding never drifts.
					lx_num = RasterModifier * dx;
					delta = lx_num / dy;

					modInc = lx_num % dy;
					if(modInc < 0)
					{
						delta--;
						modInc += dy;
					}

					mod -= dy;

					while(ey1 != ey2)
					{
						incr = delta;
						mod += modInc;
						if(mod >= 0)
						{
							mod -= dy;
							incr++;
						}

						x2 = x1 + incr;
						this.RenderScanline(ey1, x1, RasterModifier - deltaWidth, x2, deltaWidth); //1-ey1_ModPSize = delta_aa_Pixel
						x1 = x2;

						ey1 += delta_sign;
						this.SetCell(x1 >> RasterShift, ey1);
					}
				}

				this.RenderScanline(ey1, x1, RasterModifier - deltaWidth, toX, ey2_ModPSize);
			}
		}

		/// <summary>
		/// Resets cells and bounds; the pool itself is not rewound here.
		/// </summary>
		internal void Reset()
		{
			this.firstCell.nextAdded = null;
			this.lastCell = this.firstCell;
			this.sortedRows = null;

			this.currentCell = this.cellPool.NextCell(MaxScanlineX, MaxScanlineX, 0, 0);
			this.lastX = 0;
			this.lastY = 0;
			this.minX = Int32.MaxValue;
			this.minY = Int32.MaxValue;
			this.maxX = Int32.MinValue + 1;
			this.maxY = Int32.MinValue + 1;
			this.sorted = false;
		}

		internal void MoveTo(int x, int y)
		{
			// A new start after sorting discards the sorted outline.
			if(this.sorted)
			{
				this.Reset();
			}
			this.SetCell(x >> RasterShift, y >> RasterShift);
			this.lastX = x;
			this.lastY = y;
		}

		internal void LineTo(int x, int y)
		{
			this.RenderLine(this.lastX, this.lastY, x, y);
			this.lastX = x;
			this.lastY = y;
			// New edges invalidate the sorted rows.
			this.sorted = false;
		}

		internal void SortCells()
		{
			// Sorting runs once per outline; the open cell is flushed first so its coverage is
			// included.
			if(this.sorted)
			{
				return;
			}

			//Needed for off grid EOs which can change YMax & run this code...
			this.AddCurrentCell();

			// With nothing to sort, sortedRows stays null.
			if(this.firstCell.nextAdded == null)
			{
				//there is nothing for the gss ... e.g _| is clipped out (nohting in the scanline array yet)!
				return;
			}
			if(this.maxY > 0 && this.minY < 0)
			{
				//no nodes at all
				return;
			}

			// One slot per row from min y to max y; the slot index is y - minY.
			int nsize = this.maxY - this.minY + 1;
			this.sortedRows = new CoverageCell[nsize];

			CoverageCell xgss, ggssCur, ggssPrev;
			xgss = this.firstCell.nextAdded;
			while(xgss != null)
			{
				if(this.sortedRows[xgss.y - this.minY] == null)
				{
					//YGSS -> Method now of inserting into list since XGss are not necessarily ordered!
					xgss.nextInRow = null;
					this.sortedRows[xgss.y - this.minY] = xgss;
				}
				else
				{
					ggssCur = this.sortedRows[xgss.y - this.minY];
					ggssPrev = null;
					// Inserts before the first cell whose x is not smaller. Cells with equal x and
					// y stay separate entries, the later one first, so readers must sum them.
					while(ggssCur != null)
					{
						if(ggssCur.x >= xgss.x)
						{
							break;
						}

						ggssPrev = ggssCur;
						ggssCur = ggssCur.nextInRow;
					}

					if(ggssPrev == null)
					{
						xgss.nextInRow = ggssCur;
						this.sortedRows[xgss.y - this.minY] = xgss;
					}
					else
					{
						ggssPrev.nextInRow = xgss;
						xgss.nextInRow = ggssCur;
					}
				}

				xgss = xgss.nextAdded;
			} //While

			this.sorted = true;
		}

		internal int SelectAssembly(uint y)
		{
			return 0;
		}

		internal CoverageCell GetRowCells(uint y)
		{
			// Needs SortCells to have built the rows and y within min..max y; the long cast
			// keeps the subtraction from wrapping. A row with no cells yields null.
			return this.sortedRows[(int) ((long) y - this.minY)];
		}
		#endregion
	}

	#endregion
}
