using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace jalriren.biz.VtexWS
{
	[GeneratedCode("System.Xml", "4.6.1055.0")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
	public class StockKeepingUnitDTO
	{
		private int? commercialConditionIdField;

		private bool commercialConditionIdFieldSpecified;

		private decimal? costPriceField;

		private bool costPriceFieldSpecified;

		private decimal? cubicWeightField;

		private bool cubicWeightFieldSpecified;

		private DateTime? dateUpdatedField;

		private bool dateUpdatedFieldSpecified;

		private DateTime? estimatedDateArrivalField;

		private bool estimatedDateArrivalFieldSpecified;

		private decimal? heightField;

		private bool heightFieldSpecified;

		private int? idField;

		private bool idFieldSpecified;

		private string internalNoteField;

		private bool? isActiveField;

		private bool isActiveFieldSpecified;

		private bool? isAvaiableField;

		private bool isAvaiableFieldSpecified;

		private bool? isKitField;

		private bool isKitFieldSpecified;

		private decimal? lengthField;

		private bool lengthFieldSpecified;

		private decimal? listPriceField;

		private bool listPriceFieldSpecified;

		private string manufacturerCodeField;

		private string measurementUnitField;

		private int? modalIdField;

		private bool modalIdFieldSpecified;

		private string modalTypeField;

		private string nameField;

		private decimal? priceField;

		private bool priceFieldSpecified;

		private int? productIdField;

		private bool productIdFieldSpecified;

		private string productNameField;

		private decimal? realHeightField;

		private bool realHeightFieldSpecified;

		private decimal? realLengthField;

		private bool realLengthFieldSpecified;

		private decimal? realWeightKgField;

		private bool realWeightKgFieldSpecified;

		private decimal? realWidthField;

		private bool realWidthFieldSpecified;

		private string refIdField;

		private decimal? rewardValueField;

		private bool rewardValueFieldSpecified;

		private StockKeepingUnitEanDTO[] stockKeepingUnitEansField;

		private decimal? unitMultiplierField;

		private bool unitMultiplierFieldSpecified;

		private bool venderSeparadamenteField;

		private bool venderSeparadamenteFieldSpecified;

		private decimal? weightKgField;

		private bool weightKgFieldSpecified;

		private decimal? widthField;

		private bool widthFieldSpecified;

		[XmlElement(IsNullable = true)]
		public int? CommercialConditionId
		{
			get
			{
				return commercialConditionIdField;
			}
			set
			{
				commercialConditionIdField = value;
			}
		}

		[XmlIgnore]
		public bool CommercialConditionIdSpecified
		{
			get
			{
				return commercialConditionIdFieldSpecified;
			}
			set
			{
				commercialConditionIdFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? CostPrice
		{
			get
			{
				return costPriceField;
			}
			set
			{
				costPriceField = value;
			}
		}

		[XmlIgnore]
		public bool CostPriceSpecified
		{
			get
			{
				return costPriceFieldSpecified;
			}
			set
			{
				costPriceFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? CubicWeight
		{
			get
			{
				return cubicWeightField;
			}
			set
			{
				cubicWeightField = value;
			}
		}

		[XmlIgnore]
		public bool CubicWeightSpecified
		{
			get
			{
				return cubicWeightFieldSpecified;
			}
			set
			{
				cubicWeightFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public DateTime? DateUpdated
		{
			get
			{
				return dateUpdatedField;
			}
			set
			{
				dateUpdatedField = value;
			}
		}

		[XmlIgnore]
		public bool DateUpdatedSpecified
		{
			get
			{
				return dateUpdatedFieldSpecified;
			}
			set
			{
				dateUpdatedFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public DateTime? EstimatedDateArrival
		{
			get
			{
				return estimatedDateArrivalField;
			}
			set
			{
				estimatedDateArrivalField = value;
			}
		}

		[XmlIgnore]
		public bool EstimatedDateArrivalSpecified
		{
			get
			{
				return estimatedDateArrivalFieldSpecified;
			}
			set
			{
				estimatedDateArrivalFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? Height
		{
			get
			{
				return heightField;
			}
			set
			{
				heightField = value;
			}
		}

		[XmlIgnore]
		public bool HeightSpecified
		{
			get
			{
				return heightFieldSpecified;
			}
			set
			{
				heightFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public int? Id
		{
			get
			{
				return idField;
			}
			set
			{
				idField = value;
			}
		}

		[XmlIgnore]
		public bool IdSpecified
		{
			get
			{
				return idFieldSpecified;
			}
			set
			{
				idFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string InternalNote
		{
			get
			{
				return internalNoteField;
			}
			set
			{
				internalNoteField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public bool? IsActive
		{
			get
			{
				return isActiveField;
			}
			set
			{
				isActiveField = value;
			}
		}

		[XmlIgnore]
		public bool IsActiveSpecified
		{
			get
			{
				return isActiveFieldSpecified;
			}
			set
			{
				isActiveFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public bool? IsAvaiable
		{
			get
			{
				return isAvaiableField;
			}
			set
			{
				isAvaiableField = value;
			}
		}

		[XmlIgnore]
		public bool IsAvaiableSpecified
		{
			get
			{
				return isAvaiableFieldSpecified;
			}
			set
			{
				isAvaiableFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public bool? IsKit
		{
			get
			{
				return isKitField;
			}
			set
			{
				isKitField = value;
			}
		}

		[XmlIgnore]
		public bool IsKitSpecified
		{
			get
			{
				return isKitFieldSpecified;
			}
			set
			{
				isKitFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? Length
		{
			get
			{
				return lengthField;
			}
			set
			{
				lengthField = value;
			}
		}

		[XmlIgnore]
		public bool LengthSpecified
		{
			get
			{
				return lengthFieldSpecified;
			}
			set
			{
				lengthFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? ListPrice
		{
			get
			{
				return listPriceField;
			}
			set
			{
				listPriceField = value;
			}
		}

		[XmlIgnore]
		public bool ListPriceSpecified
		{
			get
			{
				return listPriceFieldSpecified;
			}
			set
			{
				listPriceFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string ManufacturerCode
		{
			get
			{
				return manufacturerCodeField;
			}
			set
			{
				manufacturerCodeField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string MeasurementUnit
		{
			get
			{
				return measurementUnitField;
			}
			set
			{
				measurementUnitField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public int? ModalId
		{
			get
			{
				return modalIdField;
			}
			set
			{
				modalIdField = value;
			}
		}

		[XmlIgnore]
		public bool ModalIdSpecified
		{
			get
			{
				return modalIdFieldSpecified;
			}
			set
			{
				modalIdFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string ModalType
		{
			get
			{
				return modalTypeField;
			}
			set
			{
				modalTypeField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string Name
		{
			get
			{
				return nameField;
			}
			set
			{
				nameField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? Price
		{
			get
			{
				return priceField;
			}
			set
			{
				priceField = value;
			}
		}

		[XmlIgnore]
		public bool PriceSpecified
		{
			get
			{
				return priceFieldSpecified;
			}
			set
			{
				priceFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public int? ProductId
		{
			get
			{
				return productIdField;
			}
			set
			{
				productIdField = value;
			}
		}

		[XmlIgnore]
		public bool ProductIdSpecified
		{
			get
			{
				return productIdFieldSpecified;
			}
			set
			{
				productIdFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string ProductName
		{
			get
			{
				return productNameField;
			}
			set
			{
				productNameField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? RealHeight
		{
			get
			{
				return realHeightField;
			}
			set
			{
				realHeightField = value;
			}
		}

		[XmlIgnore]
		public bool RealHeightSpecified
		{
			get
			{
				return realHeightFieldSpecified;
			}
			set
			{
				realHeightFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? RealLength
		{
			get
			{
				return realLengthField;
			}
			set
			{
				realLengthField = value;
			}
		}

		[XmlIgnore]
		public bool RealLengthSpecified
		{
			get
			{
				return realLengthFieldSpecified;
			}
			set
			{
				realLengthFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? RealWeightKg
		{
			get
			{
				return realWeightKgField;
			}
			set
			{
				realWeightKgField = value;
			}
		}

		[XmlIgnore]
		public bool RealWeightKgSpecified
		{
			get
			{
				return realWeightKgFieldSpecified;
			}
			set
			{
				realWeightKgFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? RealWidth
		{
			get
			{
				return realWidthField;
			}
			set
			{
				realWidthField = value;
			}
		}

		[XmlIgnore]
		public bool RealWidthSpecified
		{
			get
			{
				return realWidthFieldSpecified;
			}
			set
			{
				realWidthFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public string RefId
		{
			get
			{
				return refIdField;
			}
			set
			{
				refIdField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? RewardValue
		{
			get
			{
				return rewardValueField;
			}
			set
			{
				rewardValueField = value;
			}
		}

		[XmlIgnore]
		public bool RewardValueSpecified
		{
			get
			{
				return rewardValueFieldSpecified;
			}
			set
			{
				rewardValueFieldSpecified = value;
			}
		}

		[XmlArray(IsNullable = true)]
		public StockKeepingUnitEanDTO[] StockKeepingUnitEans
		{
			get
			{
				return stockKeepingUnitEansField;
			}
			set
			{
				stockKeepingUnitEansField = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? UnitMultiplier
		{
			get
			{
				return unitMultiplierField;
			}
			set
			{
				unitMultiplierField = value;
			}
		}

		[XmlIgnore]
		public bool UnitMultiplierSpecified
		{
			get
			{
				return unitMultiplierFieldSpecified;
			}
			set
			{
				unitMultiplierFieldSpecified = value;
			}
		}

		public bool VenderSeparadamente
		{
			get
			{
				return venderSeparadamenteField;
			}
			set
			{
				venderSeparadamenteField = value;
			}
		}

		[XmlIgnore]
		public bool VenderSeparadamenteSpecified
		{
			get
			{
				return venderSeparadamenteFieldSpecified;
			}
			set
			{
				venderSeparadamenteFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? WeightKg
		{
			get
			{
				return weightKgField;
			}
			set
			{
				weightKgField = value;
			}
		}

		[XmlIgnore]
		public bool WeightKgSpecified
		{
			get
			{
				return weightKgFieldSpecified;
			}
			set
			{
				weightKgFieldSpecified = value;
			}
		}

		[XmlElement(IsNullable = true)]
		public decimal? Width
		{
			get
			{
				return widthField;
			}
			set
			{
				widthField = value;
			}
		}

		[XmlIgnore]
		public bool WidthSpecified
		{
			get
			{
				return widthFieldSpecified;
			}
			set
			{
				widthFieldSpecified = value;
			}
		}
	}
}
