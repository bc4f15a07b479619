/*
 * Defines the storage error family: a base exception that keeps the caller's detail text in
 * AdditionalMessage plus an optional error code. Subclasses for select, save, delete, open and
 * close failures only forward to its constructors. When an inner exception is wrapped, Message
 * becomes the fixed public text and the detail stays in AdditionalMessage.
 */
using System;
using homegrown.xml;

namespace homegrown.data
{
   /// <summary>
   /// Summary description for StorageException.
   /// </summary>
   public class StorageException : Exception
   {
      /// <summary>
      /// Used as Message whenever an inner exception is wrapped, so the detail text never appears
      /// in Message for those constructors.
      /// </summary>
      protected const string PUBLIC_ERRORMESSAGE = "Problem during database-communication";

      StorageErrorCode    errorCode;

      string              additionalMessage;

      public string AdditionalMessage
      {
         get
         {
            return additionalMessage;
         }
         set
         {
            additionalMessage = value;
         }
      }

      public StorageErrorCode ErrorCode
      {
         set 
         { 
            errorCode = value; 
         }
         get 
         { 
            return errorCode; 
         }
      }

      /// <summary>
      /// Without an inner exception the detail text is both Message and AdditionalMessage, and
      /// ErrorCode keeps its default value.
      /// </summary>
      public StorageException(string msg) : base(msg)
      {
         additionalMessage = msg;  
      }

      public StorageException(string msg, Exception e) : base(PUBLIC_ERRORMESSAGE, e)
      {
         additionalMessage = msg;  
      }

      /// <summary>
      /// Only this constructor, and the subclass constructors that call it, set ErrorCode.
      /// </summary>
      public StorageException(string msg, StorageErrorCode errorCode, Exception innerException) : base(PUBLIC_ERRORMESSAGE, innerException)
      {
         additionalMessage = msg;  
         this.errorCode = errorCode;
      }

      /// <summary>
      /// Puts the detail text on its own line above the standard exception text, which carries the
      /// type, Message and any inner exception.
      /// </summary>
      public override string ToString()
      {
         return additionalMessage + "\r\n" + base.ToString();
      }
   }

   public class StorageSelectException : StorageException
   {  
      public StorageSelectException(string msg) : base(msg)
      {
      }
   
      public StorageSelectException(string msg, Exception e) : base(msg, e)
      {
      }

      public StorageSelectException(string msg, StorageErrorCode errorCode, Exception innerException) : base(msg, errorCode, innerException)
      {
      }
      
   }

   public class StorageSaveException : StorageException
   {  
      public StorageSaveException(string msg) : base(msg)
      {
      }
   
      public StorageSaveException(string msg, Exception e) : base(msg, e)
      {
      }

      public StorageSaveException(string msg, StorageErrorCode errorCode, Exception innerException) : base(msg, errorCode, innerException)
      {
      }
   }

   public class StorageDeleteException : StorageException
   {  
      public StorageDeleteException(string msg) : base(msg)
      {
      }
   
      public StorageDeleteException(string msg, Exception e) : base(msg, e)
      {
      }

      public StorageDeleteException(string msg, StorageErrorCode errorCode, Exception innerException) : base(msg, errorCode, innerException)
      {
      }
   }

   /// <summary>
   /// Open and close exceptions have no error-code constructor.
   /// </summary>
   public class StorageOpenException : StorageException
   {  
      public StorageOpenException(string msg) : base(msg)
      {
      }
   
      public StorageOpenException(string msg, Exception e) : base(msg, e)
      {
      }
   }

   public class StorageCloseException : StorageException
   {  
      public StorageCloseException(string msg) : base(msg)
      {
      }
   
      public StorageCloseException(string msg, Exception e) : base(msg, e)
      {
      }
   }
}
