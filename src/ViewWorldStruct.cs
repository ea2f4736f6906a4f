namespace EllatecDigCubeDatabase
{
	/// <summary>
	/// One shared world as listed by the browser; thumbZipped stays null until its thumbnail arrives.
	/// </summary>
	public struct ViewWorldStruct
	{
		public string worldName;
		public string worldID;
		public bool isDownloaded;
		public byte[] thumbZipped;
	}
}
