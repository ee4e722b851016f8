// Stand-in for Paroxe PDF Renderer (Paroxe.PdfRenderer): documents read with PdfPig for page count and size; a rendered page is a blank texture of the page's size.
using System;
using System.Collections.Generic;
using UglyToad.PdfPig;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument : IDisposable
    {
        private readonly List<PDFPage> pages = new List<PDFPage>();
        private PDFRenderer renderer;

        public PDFDocument(string filePath)
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(filePath))
                {
                    for (int i = 1; i <= document.NumberOfPages; i++)
                    {
                        var page = document.GetPage(i);
                        pages.Add(new PDFPage((int)Math.Round(page.Width), (int)Math.Round(page.Height)));
                    }
                }
                IsValid = true;
            }
            catch (Exception)
            {
                pages.Clear();
                IsValid = false;
            }
        }

        public bool IsValid { get; private set; }

        public PDFRenderer Renderer
        {
            get
            {
                if (renderer == null)
                {
                    renderer = new PDFRenderer();
                }
                return renderer;
            }
        }

        public int GetPageCount()
        {
            return pages.Count;
        }

        public PDFPage GetPage(int index)
        {
            return pages[index];
        }

        public void Dispose()
        {
            pages.Clear();
            IsValid = false;
        }
    }

    public class PDFPage : IDisposable
    {
        internal PDFPage(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal int Width { get; private set; }
        internal int Height { get; private set; }

        public void Dispose()
        {
        }
    }

    public class PDFRenderer : IDisposable
    {
        public Texture2D RenderPageToTexture(PDFPage page)
        {
            return new Texture2D(page.Width, page.Height);
        }

        public void Dispose()
        {
        }
    }
}
