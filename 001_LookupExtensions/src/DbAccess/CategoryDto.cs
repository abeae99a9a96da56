/*
 * Plain data object for a category, exposed to COM only through its interface. Its images are
 * reached through ImageCount, GetImage and AddImage, because the generic list itself is not
 * COM-visible. The list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
  [ComVisible(true)]
  [Guid("9D362FAB-77A4-4F18-9CED-77CFC2895B7A")]
  [ClassInterface(ClassInterfaceType.None)]
  public class CategoryDto : ICategoryDto
  {
    public int CategoryId { get; set; }
    public int CategoryType { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
    public DateTime DateAdded { get; set; }
    public List<ImageDto> Images { get; set; } = new List<ImageDto>();
    public int ImageCount => Images.Count;
    public ImageDto GetImage(int index) => Images[index];

    public void AddImage(ImageDto image)
    {
      Images.Add(image);
    }
  }
}
