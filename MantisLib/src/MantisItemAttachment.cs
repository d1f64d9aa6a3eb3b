using System;
using System.IO;

namespace MantisLib
{
	/// <summary>
	/// An attachment of an item or of one of its comments (MsgID).
	/// </summary>
	[Serializable]
	public class MantisItemAttachment
	{
		protected int _nAttID = 0;
		protected int _nMsgID = 0;

		public MantisItemAttachment() {}

		public int AttID
		{
			get { return _nAttID; }
			set { _nAttID = value; }
		}
		public int MsgID
		{
			get { return _nMsgID; }
			set { _nMsgID = value; }
		}
	}

	/// <summary>
	/// An attachment with its file: name, type, size, CRC and, when it is added or fetched, the
	/// content as a stream. The stream itself is not serialized.
	/// </summary>
	[Serializable]
	public class MantisItemAttachmentFullDetail : MantisItemAttachment
	{
		private string _strFileName = string.Empty;
		private string _strDescription = string.Empty;
		private string _strContentType = string.Empty;
		private long _nFileLength = 0;
		private long _nFileCRC = 0;
		[NonSerialized]
		private Stream _attStream = null;

		public MantisItemAttachmentFullDetail() {}

		public string FileName
		{
			get { return _strFileName; }
			set { _strFileName = value; }
		}
		public string Description
		{
			get { return _strDescription; }
			set { _strDescription = value; }
		}
		public string ContentType
		{
			get { return _strContentType; }
			set { _strContentType = value; }
		}
		public long FileLength
		{
			get { return _nFileLength; }
			set { _nFileLength = value; }
		}
		public long FileCRC
		{
			get { return _nFileCRC; }
			set { _nFileCRC = value; }
		}
		public Stream AttStream
		{
			get { return _attStream; }
			set { _attStream = value; }
		}
	}
}
