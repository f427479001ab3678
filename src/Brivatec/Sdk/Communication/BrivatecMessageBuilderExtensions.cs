namespace Brivatec.Sdk.Communication
{
	public static class BrivatecMessageBuilderExtensions
	{
		/// <summary>
		/// Writes a command as its single byte value, so PlatformCommand values must fit in a byte.
		/// </summary>
		public static BrivatecMessageBuilder Write(this BrivatecMessageBuilder builder, PlatformCommand command)
		{
			return builder.Write((byte)command);
		}
	}
}
