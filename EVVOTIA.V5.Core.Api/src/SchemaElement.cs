using System;

using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
	/// <summary>
	/// Defines either a price or attribute header of EVVOTIA.
	/// </summary>
	public class SchemaElement : ISchemaElement
	{
		private AllowValues _allowValues;
		protected ISchemaElement _parent;

		public SchemaElement()
		{
		}

		/// <summary>
		/// The copy shares the source's cached allow values, which still refer to the source
		/// element. Parent is not copied here.
		/// </summary>
		public SchemaElement(SchemaElement other)
		{
			CoreId = other.CoreId;
			Id = other.Id;
			Code = other.Code;
			DataType = other.DataType;
			Description = other.Description;
			AbbreviatedDescription = other.AbbreviatedDescription;
			SchemaType = other.SchemaType;
			_allowValues = other._allowValues;
			Precision = other.Precision;
		}

		/// <summary>
		/// Gets the schema element ID from EVVOTIA. Can be attribute or price
		/// ID.
		/// </summary>
        public int Id
		{
			get;

			internal set;
		}

		/// <summary>
		/// Gets the schema element precision
		/// </summary>
        public int Precision
        {
            get;
            internal set;
        }

		/// <summary>
		/// Gets the schema element code from EVVOTIA, if it has one.
		/// </summary>
        public string Code
		{
			get;

			internal set;
		}

		/// <summary>
		/// Gets the schema element abbreviated description from EVVOTIA, if it has one.
		/// </summary>
        public string AbbreviatedDescription
		{
			get;

			internal set;
		}

		/// <summary>
		/// Gets the schema element description from EVVOTIA.
		/// </summary>
        public string Description
		{
			get;

			internal set;
		}

		/// <summary>
		/// Gets or sets the internal core ID number
		/// </summary>
		internal int CoreId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the schema element data type (will be <see cref="DataType.Long"/> for
		/// prices).
		/// </summary>
        public DataType DataType
		{
			get;

			internal set;
		}

		/// <summary>
		/// Long maps to int and Float to float, which are the runtime types that ConvertValue
		/// stores. Any unlisted data type maps to string.
		/// </summary>
		public Type Type
		{
			get
			{
				switch (DataType)
				{
					case DataType.Long:
						return typeof(int);

					case DataType.Float:
						return typeof(float);

					case DataType.Date:
						return typeof(DateTime);

					default:
						return typeof(string);
				}
			}
		}

		/// <summary>
		/// Gets the schema element type (use this to populate select lists).
		/// </summary>
		public SchemaType SchemaType
		{
			get;

			internal set;
		}

		/// <summary>
		/// Gets the schema conditioning type of this element.
		/// </summary>
        public ConditionType ConditionType
		{
			get;

			internal set;
		}

		/// <summary>
		/// Gets the 'can apply history' flag associated with this schema element.
		/// </summary>
		public virtual bool CanApplyHistory
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the 'can apply conditions' flag associated with this schema element.
		/// </summary>
		public virtual bool CanApplyConditions
		{
			get
			{
				return SchemaType != SchemaType.Reserved;
			}
		}

		/// <summary>
		/// Gets the 'can apply selections' flag associated with this schema element.
		/// </summary>
		public virtual bool CanApplySelections
		{
			get
			{
				return SchemaType != SchemaType.Footnote;
			}
		}

		/// <summary>
		/// Equality and the hash use only CoreId, so two elements with the same CoreId are equal
		/// even if their descriptions differ. CoreId must not change while the element is used as a
		/// key.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as SchemaElement;

			return other != null && CoreId == other.CoreId;
		}

		public override int GetHashCode()
		{
			return CoreId.GetHashCode();
		}

		/// <summary>
		/// Gets the allow values associated with this element.
		/// </summary>
		public IAllowValues AllowValues
		{
			// Created on first access and then kept for the life of the element.
			get
			{
				if (_allowValues == null)
				{
					_allowValues = new AllowValues(this);
				}

				return _allowValues;
			}
		}

		/// <summary>
		/// Gets the parent going up the schema elements tree.
		/// </summary>
		public virtual ISchemaElement Parent
		{
			get
			{
				return _parent;
			}

			protected internal set
			{
				_parent = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this schemaElement is a price.
		/// </summary>
		public bool IsPrice
		{
			get
			{
				// LowPrice and DelPlusOptionsPrice count as prices here as well, although the
				// Attribute constructor treats only GuidePrice, BasicPrice and HighPrice
				// specially.
				return (SchemaType == SchemaType.LowPrice ||
						SchemaType == SchemaType.BasicPrice ||
						SchemaType == SchemaType.DelPlusOptionsPrice ||
						SchemaType == SchemaType.GuidePrice ||
						SchemaType == SchemaType.HighPrice);
			}
		}
	}
}
