using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
	/// <summary>
	/// Id and CoreId are both filled from the same core key.
	/// </summary>
	internal class AllowValue : IAllowValue
	{
		/// <summary>
		/// Used by the core to lookup this value
		/// </summary>
		protected internal string CoreId
		{
			get;

			set;
		}

		public string Id
		{
			get;

			protected internal set;
		}

		public string Description
		{
			get;

			internal set;
		}

		public object Value
		{
			get;

			internal set;
		}
	}
}
