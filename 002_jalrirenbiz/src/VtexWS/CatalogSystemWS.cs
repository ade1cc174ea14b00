using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace jalriren.biz.VtexWS
{
    [GeneratedCode("System.Xml", "4.6.1055.0"), DesignerCategory("code"), DebuggerStepThrough, Serializable, XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class ImageDTO
    {
        private int? archiveFormatIdField;

        private bool archiveFormatIdFieldSpecified;

        private int? archiveParentIdField;

        private bool archiveParentIdFieldSpecified;

        private int? archiveTypeIdField;

        private bool archiveTypeIdFieldSpecified;

        private DateTime? dateLastModifiedField;

        private bool dateLastModifiedFieldSpecified;

        private string descriptionField;

        private string fileLocationField;

        private int? heightField;

        private bool heightFieldSpecified;

        private string heightUnitMeasureField;

        private int? idField;

        private bool idFieldSpecified;

        private bool? isMainField;

        private bool isMainFieldSpecified;

        private string labelField;

        private string nameField;

        private int? stockKeepingUnitIdField;

        private bool stockKeepingUnitIdFieldSpecified;

        private string tagField;

        private string urlField;

        private int? widthField;

        private bool widthFieldSpecified;

        private string widthUnitMeasureField;

        [XmlElement(IsNullable = true)]
        public int? ArchiveFormatId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool ArchiveFormatIdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? ArchiveParentId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool ArchiveParentIdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? ArchiveTypeId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool ArchiveTypeIdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public DateTime? DateLastModified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool DateLastModifiedSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string FileLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool HeightSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string HeightUnitMeasure
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool IdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public bool? IsMain
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool IsMainSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Label
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? StockKeepingUnitId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool StockKeepingUnitIdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Tag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Url
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool WidthSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string WidthUnitMeasure
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageDTO()
        {
        }
    }

    [GeneratedCode("System.Xml", "4.6.1055.0"), DebuggerStepThrough, Serializable, XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts"), DesignerCategory("code")]
    public class CategoryDTO
    {
        private string adWordsRemarketingCodeField;

        private string descriptionField;

        private int? fatherCategoryIdField;

        private bool fatherCategoryIdFieldSpecified;

        private int? idField;

        private bool idFieldSpecified;

        private bool? isActiveField;

        private bool isActiveFieldSpecified;

        private string keywordsField;

        private string lomadeeCampaignCodeField;

        private string nameField;

        private string titleField;

        [XmlElement(IsNullable = true)]
        public string AdWordsRemarketingCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? FatherCategoryId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool FatherCategoryIdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool IdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public bool? IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool IsActiveSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Keywords
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string LomadeeCampaignCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CategoryDTO()
        {
        }
    }

    [GeneratedCode("System.Xml", "4.6.1055.0"), DesignerCategory("code"), DebuggerStepThrough, Serializable, XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts")]
    public class BrandDTO
    {
        private string adWordsRemarketingCodeField;

        private string descriptionField;

        private int? idField;

        private bool idFieldSpecified;

        private bool? isActiveField;

        private bool isActiveFieldSpecified;

        private string keywordsField;

        private string lomadeeCampaignCodeField;

        private string nameField;

        private string titleField;

        [XmlElement(IsNullable = true)]
        public string AdWordsRemarketingCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public int? Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool IdSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public bool? IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlIgnore]
        public bool IsActiveSpecified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Keywords
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string LomadeeCampaignCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [XmlElement(IsNullable = true)]
        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrandDTO()
        {
        }
    }
}
