/*
 * COM-visible contract for a logger that is first initialised with two paths and then records
 * activity.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using LookupExtensions.DbAccess;

namespace LookupExtensions
{
  [ComVisible(true)]
  [Guid("3C9EBD1B-374C-4FCC-A3F8-116322061A4D")]
  public interface IActivityLogger
  {
    void Init(string basePath, string archivePath);
    void LogApActivity();
  }
}
