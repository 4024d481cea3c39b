/*
 * Static web helpers. GetMIMEType maps a file extension to a content type from a small table built
 * on first use, and GetRoot rebuilds the application's base URL from the current request.
 */
namespace ZALLAFEN.Core.Engine.Utilities
{
	using System;
	using System.Collections;
	using System.Web;
	using System.Text;

    ///
    /// <summary>
    /// Web Utility Methods
    /// </summary>
    ///
	public class Web
	{
		/// <summary>
		/// Built on the first GetMIMEType call and never changed afterwards.
		/// </summary>
		private static Hashtable mimeExtensions = null;
		private static readonly object mimeLock = new object();
        
        static public String GetMIMEType(String extension)
        {
            
            // The table is filled under a lock, so a second first caller never sees it half filled
            lock ( mimeLock )
            {
                if ( mimeExtensions == null )
                    {
                    mimeExtensions = new Hashtable();                
                                                            
                    mimeExtensions.Add("pdf","application/pdf");
                    mimeExtensions.Add("doc","application/msword");
                    mimeExtensions.Add("xls","application/vnd.ms-excel");	
                    mimeExtensions.Add("jpg","image/jpeg");
                    mimeExtensions.Add("tiff","image/tiff");
                    mimeExtensions.Add("png","image/png");
                
                    }
            }
            // All dots are removed, so ".pdf" and "pdf" both match. The lookup is case-sensitive,
            // so "PDF" falls back to application/octet-stream, as does any unlisted extension; a
            // null extension throws.
            extension = extension.Replace(".", String.Empty );                                                        
            
            if ( mimeExtensions.ContainsKey( extension ) )
                return Convert.ToString(mimeExtensions[extension]);
            else 
                return "application/octet-stream";
        }
        
                
        static public String GetRoot( HttpRequest request )
        {                    
            Uri url = request.Url;
                
            StringBuilder site = new StringBuilder();
            
            site.Append( url.Scheme );
            site.Append( "://" );
            site.Append( url.Authority ); 
            site.Append( request.ApplicationPath.TrimEnd('/') + "/");
                                    
            return site.ToString();        
        }       
    }
}
