/*
 * Gathers MAPI property tags as public int constants, so code can name a property by its tag
 * instead of a bare number. Each PR_ value follows the MAPI tag layout: the upper 16 bits are the
 * property ID and the lower 16 bits are the property type code. The constant chosen therefore
 * fixes both which property is meant and what kind of value comes back. Several names share one
 * value and act as aliases. The one instance field builds a fixed list of four of these tags for
 * each object.
 */
namespace Evbedex
{
	/// <summary>
	/// The class has no constructor and no methods, so the constants are reached through the class
	/// name, as in MAPIProperties.PR_SUBJECT. Creating an instance only matters for the private
	/// Columns array. Because every member except Columns is const, each value is copied into
	/// referencing code at compile time. Changing a number here has no effect on another assembly
	/// until that assembly is rebuilt.
	/// </summary>
	public class MAPIProperties
	{
		public const int foo = 14;
		/// <summary>
		/// This is the largest value in the class, 1718616322 = 0x66700102. Its ID is 0x6670 and
		/// its type is 0x0102, the binary type. Every value here stays below 0x80000000 and so fits
		/// a positive int literal. A tag whose ID is 0x8000 or higher would not fit: it would need
		/// an unchecked cast from a uint or a negative literal.
		/// </summary>
		public const int PR_LONGTERM_ENTRYID_FROM_TABLE = 1718616322;
		/// <summary>
		/// Worked split: 973013022 = 0x39FF001E. Shifting right by 16 gives the ID 0x39FF, and
		/// masking with 0xFFFF gives the type 0x001E, the 8-bit string type. Because all the values
		/// are positive, the signed shift and the mask give the same halves they would give on a
		/// uint.
		/// </summary>
		public const int PR_7BIT_DISPLAY_NAME = 973013022;
		public const int PR_AB_DEFAULT_DIR = 1023803650;
		public const int PR_AB_DEFAULT_PAB = 1023869186;
		public const int PR_AB_PROVIDER_ID = 907346178;
		public const int PR_AB_PROVIDERS = 1023475970;
		public const int PR_AB_SEARCH_PATH = 1023742210;
		public const int PR_AB_SEARCH_PATH_UPDATE = 1024524546;
		/// <summary>
		/// 267649027 = 0x0FF40003: ID 0x0FF4, type 0x0003, a 32-bit integer. Every tag whose low
		/// half is 3 yields an int value.
		/// </summary>
		public const int PR_ACCESS = 267649027;
		public const int PR_ACCESS_LEVEL = 267845635;
		public const int PR_ACCOUNT = 973078558;
		/// <summary>
		/// This is the smallest ID in the list. 65539 = 0x00010003, which is ID 1 with the 32-bit
		/// integer type. Tags with small IDs like this one give small decimal values, because the
		/// ID sits in the upper half.
		/// </summary>
		public const int PR_ACKNOWLEDGEMENT_MODE = 65539;
		public const int PR_ADDRTYPE = 805437470;
		public const int PR_ALTERNATE_RECIPIENT = 973144322;
		/// <summary>
		/// 131083 = 0x0002000B: ID 2 with type 0x000B, the boolean type. Flags such as this one and
		/// PR_AUTO_FORWARDED end in 0x000B.
		/// </summary>
		public const int PR_ALTERNATE_RECIPIENT_ALLOWED = 131083;
		public const int PR_ANR = 906756126;
		public const int PR_ASSISTANT = 976224286;
		public const int PR_ASSISTANT_TELEPHONE_NUMBER = 976093214;
		public const int PR_ASSOC_CONTENT_COUNT = 907476995;
		public const int PR_ATTACH_ADDITIONAL_INFO = 923730178;
		public const int PR_ATTACH_DATA_BIN = 922812674;
		/// <summary>
		/// PR_ATTACH_DATA_OBJ and PR_ATTACH_DATA_BIN share the ID 0x3701 and differ only in the
		/// type half. This constant is 0x3701000D, the object type, and the one above is
		/// 0x37010102, binary, which is 245 larger. They are two different tags for the same
		/// property, so a lookup keyed on the full int treats them as unrelated.
		/// </summary>
		public const int PR_ATTACH_DATA_OBJ = 922812429;
		public const int PR_ATTACH_ENCODING = 922878210;
		public const int PR_ATTACH_EXTENSION = 922943518;
		public const int PR_ATTACH_FILENAME = 923009054;
		public const int PR_ATTACH_LONG_FILENAME = 923205662;
		public const int PR_ATTACH_LONG_PATHNAME = 923598878;
		public const int PR_ATTACH_METHOD = 923074563;
		public const int PR_ATTACH_MIME_TAG = 923664414;
		public const int PR_ATTACH_NUM = 237043715;
		public const int PR_ATTACH_PATHNAME = 923271198;
		public const int PR_ATTACH_RENDERING = 923336962;
		public const int PR_ATTACH_SIZE = 236978179;
		public const int PR_ATTACH_TAG = 923402498;
		public const int PR_ATTACH_TRANSPORT_NAME = 923533342;
		public const int PR_ATTACHMENT_X400_PARAMETERS = 922747138;
		public const int PR_AUTHORIZING_USERS = 196866;
		public const int PR_AUTO_FORWARD_COMMENT = 262174;
		public const int PR_AUTO_FORWARDED = 327691;
		public const int PR_BEEPER_TELEPHONE_NUMBER = 975241246;
		/// <summary>
		/// 977403968 = 0x3A420040: ID 0x3A42, type 0x0040, the system time type. Date and time tags
		/// in this class, such as PR_CREATION_TIME, share this 0x0040 low half.
		/// </summary>
		public const int PR_BIRTHDAY = 977403968;
		/// <summary>
		/// PR_BODY is 0x1000001E: ID 0x1000 with the 8-bit string type. In MAPI the Unicode form of
		/// a string property uses type 0x001F, which here would be this value plus one. This
		/// constant asks only for the 8-bit form.
		/// </summary>
		public const int PR_BODY = 268435486;
		public const int PR_BODY_CRC = 236716035;
		public const int PR_BUSINESS_ADDRESS_CITY = 975634462;
		public const int PR_BUSINESS_ADDRESS_COUNTRY = 975568926;
		public const int PR_BUSINESS_ADDRESS_POST_OFFICE_BOX = 975896606;
		public const int PR_BUSINESS_ADDRESS_POSTAL_CODE = 975831070;
		public const int PR_BUSINESS_ADDRESS_STATE_OR_PROVINCE = 975699998;
		public const int PR_BUSINESS_ADDRESS_STREET = 975765534;
		public const int PR_BUSINESS_FAX_NUMBER = 975437854;
		public const int PR_BUSINESS_HOME_PAGE = 978386974;
		public const int PR_BUSINESS_TELEPHONE_NUMBER = 973602846;
		public const int PR_BUSINESS2_TELEPHONE_NUMBER = 974848030;
		public const int PR_CALLBACK_TELEPHONE_NUMBER = 973209630;
		public const int PR_CAR_TELEPHONE_NUMBER = 975044638;
		public const int PR_CELLULAR_TELEPHONE_NUMBER = 974913566;
		public const int PR_CHILDRENS_NAMES = 978849822;
		/// <summary>
		/// 3735616 = 0x00390040: ID 0x39 and the time type.
		/// </summary>
		public const int PR_CLIENT_SUBMIT_TIME = 3735616;
		public const int PR_COMMENT = 805568542;
		public const int PR_COMMON_VIEWS_ENTRYID = 904265986;
		public const int PR_COMPANY_MAIN_PHONE_NUMBER = 978780190;
		public const int PR_COMPANY_NAME = 974520350;
		public const int PR_COMPUTER_NETWORK_NAME = 977862686;
		/// <summary>
		/// 978587678 = 0x3A54101E. The 0x1000 bit in the type half marks a multi-valued property,
		/// so 0x101E is an array of 8-bit strings rather than one string.
		/// </summary>
		public const int PR_CONTACT_ADDRTYPES = 978587678;
		public const int PR_CONTACT_DEFAULT_ADDRESS_INDEX = 978649091;
		public const int PR_CONTACT_EMAIL_ADDRESSES = 978718750;
		/// <summary>
		/// 978522370 = 0x3A531102: a multi-valued binary type, 0x1102, which is an array of byte
		/// arrays.
		/// </summary>
		public const int PR_CONTACT_ENTRYIDS = 978522370;
		/// <summary>
		/// 978452552 = 0x3A520048: type 0x0048 is the GUID type, so the value is a 16-byte class
		/// identifier, not text.
		/// </summary>
		public const int PR_CONTACT_VERSION = 978452552;
		public const int PR_CONTAINER_CLASS = 907214878;
		/// <summary>
		/// 906952717 = 0x360F000D: the object type, 0x000D. Tags of this type refer to objects such
		/// as tables, not to plain values. PR_CONTAINER_HIERARCHY, PR_MESSAGE_ATTACHMENTS and
		/// PR_MESSAGE_RECIPIENTS also end in 0x000D.
		/// </summary>
		public const int PR_CONTAINER_CONTENTS = 906952717;
		public const int PR_CONTAINER_FLAGS = 905969667;
		public const int PR_CONTAINER_HIERARCHY = 906887181;
		/// <summary>
		/// 907280404 = 0x36140014: type 0x0014 is the 64-bit integer type. The same type code
		/// appears in the other version tags here, such as PR_CREATION_VERSION and
		/// PR_MODIFY_VERSION.
		/// </summary>
		public const int PR_CONTAINER_MODIFY_VERSION = 907280404;
		public const int PR_CONTENT_CONFIDENTIALITY_ALGORITHM_ID = 393474;
		public const int PR_CONTENT_CORRELATOR = 459010;
		public const int PR_CONTENT_COUNT = 906100739;
		public const int PR_CONTENT_IDENTIFIER = 524318;
		public const int PR_CONTENT_INTEGRITY_CHECK = 201326850;
		public const int PR_CONTENT_LENGTH = 589827;
		public const int PR_CONTENT_RETURN_REQUESTED = 655371;
		public const int PR_CONTENT_UNREAD = 906166275;
		public const int PR_CONTENTS_SORT_ORDER = 906825731;
		/// <summary>
		/// 1056964611 = 0x3F000003. The control tags from here through PR_YPOS sit in the 0x3Fxx ID
		/// range. They are integers, binary values or booleans, depending on their low half.
		/// </summary>
		public const int PR_CONTROL_FLAGS = 1056964611;
		public const int PR_CONTROL_ID = 1057423618;
		public const int PR_CONTROL_STRUCTURE = 1057030402;
		public const int PR_CONTROL_TYPE = 1057095683;
		public const int PR_CONVERSATION_INDEX = 7405826;
		public const int PR_CONVERSATION_KEY = 721154;
		public const int PR_CONVERSATION_TOPIC = 7340062;
		public const int PR_CONVERSION_EITS = 786690;
		public const int PR_CONVERSION_PROHIBITED = 973275147;
		public const int PR_CONVERSION_WITH_LOSS_PROHIBITED = 851979;
		public const int PR_CONVERTED_EITS = 917762;
		public const int PR_CORRELATE = 235667467;
		public const int PR_CORRELATE_MTSID = 235733250;
		/// <summary>
		/// This has the same value as PR_BUSINESS_ADDRESS_COUNTRY, so the two names are aliases. C#
		/// rejects two case labels with equal constant values in one switch, and a reverse lookup
		/// from number to name cannot tell aliases apart.
		/// </summary>
		public const int PR_COUNTRY = 975568926;
		public const int PR_CREATE_TEMPLATES = 906231821;
		public const int PR_CREATION_TIME = 805765184;
		public const int PR_CREATION_VERSION = 236519444;
		public const int PR_CURRENT_VERSION = 234881044;
		public const int PR_CUSTOMER_ID = 977928222;
		public const int PR_DEF_CREATE_DL = 907084034;
		public const int PR_DEF_CREATE_MAILUSER = 907149570;
		public const int PR_DEFAULT_PROFILE = 1023672331;
		public const int PR_DEFAULT_STORE = 872415243;
		public const int PR_DEFAULT_VIEW_ENTRYID = 907411714;
		public const int PR_DEFERRED_DELIVERY_TIME = 983104;
		public const int PR_DELEGATION = 8257794;
		public const int PR_DELETE_AFTER_SUBMIT = 234946571;
		public const int PR_DELIVER_TIME = 1048640;
		public const int PR_DELIVERY_POINT = 201785347;
		public const int PR_DELTAX = 1057161219;
		public const int PR_DELTAY = 1057226755;
		public const int PR_DEPARTMENT_NAME = 974651422;
		public const int PR_DEPTH = 805634051;
		public const int PR_DETAILS_TABLE = 906297357;
		public const int PR_DISC_VAL = 4849675;
		public const int PR_DISCARD_REASON = 1114115;
		public const int PR_DISCLOSE_RECIPIENTS = 973340683;
		public const int PR_DISCLOSURE_OF_RECIPIENTS = 1179659;
		public const int PR_DISCRETE_VALUES = 235798539;
		public const int PR_DISPLAY_BCC = 235012126;
		public const int PR_DISPLAY_CC = 235077662;
		public const int PR_DISPLAY_NAME = 805371934;
		public const int PR_DISPLAY_NAME_PREFIX = 977600542;
		public const int PR_DISPLAY_TO = 235143198;
		public const int PR_DISPLAY_TYPE = 956301315;
		public const int PR_DL_EXPANSION_HISTORY = 1245442;
		public const int PR_DL_EXPANSION_PROHIBITED = 1310731;
		public const int PR_EMAIL_ADDRESS = 805503006;
		public const int PR_END_DATE = 6357056;
		/// <summary>
		/// PR_ENTRYID is 0x0FFF0102, a binary ID. It is the first entry of Columns below.
		/// </summary>
		public const int PR_ENTRYID = 268370178;
		public const int PR_EXPIRY_TIME = 1376320;
		public const int PR_EXPLICIT_CONVERSION = 201392131;
		public const int PR_FILTERING_HOOKS = 1023934722;
		public const int PR_FINDER_ENTRYID = 904331522;
		public const int PR_FOLDER_ASSOCIATED_CONTENTS = 907018253;
		public const int PR_FOLDER_TYPE = 906035203;
		public const int PR_FORM_CATEGORY = 855900190;
		public const int PR_FORM_CATEGORY_SUB = 855965726;
		/// <summary>
		/// 855769160 = 0x33020048: another GUID-typed tag.
		/// </summary>
		public const int PR_FORM_CLSID = 855769160;
		public const int PR_FORM_CONTACT_NAME = 855834654;
		public const int PR_FORM_DESIGNER_GUID = 856227912;
		public const int PR_FORM_DESIGNER_NAME = 856162334;
		public const int PR_FORM_HIDDEN = 856096779;
		/// <summary>
		/// 856035331 = 0x33061003: type 0x1003 is a multi-valued 32-bit integer, so the value is an
		/// int array.
		/// </summary>
		public const int PR_FORM_HOST_MAP = 856035331;
		public const int PR_FORM_MESSAGE_BEHAVIOR = 856293379;
		public const int PR_FORM_VERSION = 855703582;
		public const int PR_FTP_SITE = 978059294;
		public const int PR_GENDER = 978124802;
		public const int PR_GENERATION = 973406238;
		public const int PR_GIVEN_NAME = 973471774;
		public const int PR_GOVERNMENT_ID_NUMBER = 973537310;
		public const int PR_HASATTACH = 236650507;
		public const int PR_HEADER_FOLDER_ENTRYID = 1040843010;
		public const int PR_HOBBIES = 977469470;
		public const int PR_HOME_ADDRESS_CITY = 978911262;
		public const int PR_HOME_ADDRESS_COUNTRY = 978976798;
		public const int PR_HOME_ADDRESS_POST_OFFICE_BOX = 979238942;
		public const int PR_HOME_ADDRESS_POSTAL_CODE = 979042334;
		public const int PR_HOME_ADDRESS_STATE_OR_PROVINCE = 979107870;
		public const int PR_HOME_ADDRESS_STREET = 979173406;
		public const int PR_HOME_FAX_NUMBER = 975503390;
		public const int PR_HOME_TELEPHONE_NUMBER = 973668382;
		public const int PR_HOME2_TELEPHONE_NUMBER = 976158750;
		public const int PR_ICON = 268239106;
		public const int PR_IDENTITY_DISPLAY = 1040187422;
		public const int PR_IDENTITY_ENTRYID = 1040253186;
		public const int PR_IDENTITY_SEARCH_KEY = 1040515330;
		public const int PR_IMPLICIT_CONVERSION_PROHIBITED = 1441803;
		public const int PR_IMPORTANCE = 1507331;
		public const int PR_INCOMPLETE_COPY = 3473419;
		public const int PR_INITIAL_DETAILS_PANE = 1057488899;
		public const int PR_INITIALS = 973733918;
		public const int PR_INSTANCE_KEY = 267780354;
		public const int PR_INTERNET_APPROVED = 271581214;
		public const int PR_INTERNET_ARTICLE_NUMBER = 237174787;
		public const int PR_INTERNET_CONTROL = 271646750;
		public const int PR_INTERNET_DISTRIBUTION = 271712286;
		public const int PR_INTERNET_FOLLOWUP_TO = 271777822;
		public const int PR_INTERNET_LINES = 271843331;
		public const int PR_INTERNET_MESSAGE_ID = 271908894;
		public const int PR_INTERNET_NEWSGROUPS = 271974430;
		public const int PR_INTERNET_NNTP_PATH = 272105502;
		public const int PR_INTERNET_ORGANIZATION = 272039966;
		public const int PR_INTERNET_PRECEDENCE = 272695326;
		public const int PR_INTERNET_REFERENCES = 272171038;
		public const int PR_IPM_ID = 1573122;
		public const int PR_IPM_OUTBOX_ENTRYID = 904003842;
		public const int PR_IPM_OUTBOX_SEARCH_KEY = 873529602;
		public const int PR_IPM_RETURN_REQUESTED = 201457675;
		public const int PR_IPM_SENTMAIL_ENTRYID = 904134914;
		public const int PR_IPM_SENTMAIL_SEARCH_KEY = 873660674;
		public const int PR_IPM_SUBTREE_ENTRYID = 903872770;
		public const int PR_IPM_SUBTREE_SEARCH_KEY = 873464066;
		public const int PR_IPM_WASTEBASKET_ENTRYID = 904069378;
		public const int PR_IPM_WASTEBASKET_SEARCH_KEY = 873595138;
		public const int PR_ISDN_NUMBER = 976027678;
		public const int PR_KEYWORD = 973799454;
		public const int PR_LANGUAGE = 973864990;
		public const int PR_LANGUAGES = 3080222;
		public const int PR_LAST_MODIFICATION_TIME = 805830720;
		public const int PR_LATEST_DELIVERY_TIME = 1638464;
		/// <summary>
		/// PR_LOCALITY equals PR_BUSINESS_ADDRESS_CITY, another alias pair. The same holds for
		/// PR_POST_OFFICE_BOX, PR_POSTAL_CODE, PR_STATE_OR_PROVINCE and PR_STREET_ADDRESS, each
		/// against the business address constant of the matching field.
		/// </summary>
		public const int PR_LOCALITY = 975634462;
		public const int PR_LOCATION = 973930526;
		public const int PR_MAIL_PERMISSION = 973996043;
		public const int PR_MANAGER_NAME = 978190366;
		public const int PR_MAPPING_SIGNATURE = 267911426;
		public const int PR_MDB_PROVIDER = 873726210;
		public const int PR_MESSAGE_ATTACHMENTS = 236126221;
		public const int PR_MESSAGE_CC_ME = 5767179;
		public const int PR_MESSAGE_CLASS = 1703966;
		public const int PR_MESSAGE_DELIVERY_ID = 1769730;
		public const int PR_MESSAGE_DELIVERY_TIME = 235274304;
		public const int PR_MESSAGE_DOWNLOAD_TIME = 236453891;
		public const int PR_MESSAGE_FLAGS = 235339779;
		public const int PR_MESSAGE_RECIP_ME = 5832715;
		public const int PR_MESSAGE_RECIPIENTS = 236060685;
		public const int PR_MESSAGE_SECURITY_LABEL = 1966338;
		public const int PR_MESSAGE_SIZE = 235405315;
		public const int PR_MESSAGE_SUBMISSION_ID = 4653314;
		public const int PR_MESSAGE_TO_ME = 5701643;
		public const int PR_MESSAGE_TOKEN = 201523458;
		public const int PR_MHS_COMMON_NAME = 974061598;
		public const int PR_MIDDLE_NAME = 977535006;
		public const int PR_MINI_ICON = 268173570;
		/// <summary>
		/// This shares its value with PR_CELLULAR_TELEPHONE_NUMBER. In the same way,
		/// PR_OFFICE_TELEPHONE_NUMBER and PR_OFFICE2_TELEPHONE_NUMBER equal the business telephone
		/// constants, and PR_PAGER_TELEPHONE_NUMBER equals PR_BEEPER_TELEPHONE_NUMBER.
		/// </summary>
		public const int PR_MOBILE_TELEPHONE_NUMBER = 974913566;
		public const int PR_MODIFY_VERSION = 236584980;
		public const int PR_MSG_STATUS = 236388355;
		public const int PR_NDR_DIAG_CODE = 201654275;
		public const int PR_NDR_REASON_CODE = 201588739;
		public const int PR_NEWSGROUP_NAME = 237240350;
		public const int PR_NICKNAME = 978255902;
		public const int PR_NNTP_XREF = 272629790;
		public const int PR_NON_RECEIPT_NOTIFICATION_REQUESTED = 201719819;
		public const int PR_NON_RECEIPT_REASON = 4063235;
		public const int PR_NORMALIZED_SUBJECT = 236781598;
		public const int PR_OBJECT_TYPE = 268304387;
		public const int PR_OBSOLETED_IPMS = 2031874;
		public const int PR_OFFICE_LOCATION = 974716958;
		public const int PR_OFFICE_TELEPHONE_NUMBER = 973602846;
		public const int PR_OFFICE2_TELEPHONE_NUMBER = 974848030;
		public const int PR_ORGANIZATIONAL_ID_NUMBER = 974127134;
		public const int PR_ORIG_MESSAGE_CLASS = 4915230;
		public const int PR_ORIGIN_CHECK = 2556162;
		public const int PR_ORIGINAL_AUTHOR_ADDRTYPE = 7929886;
		public const int PR_ORIGINAL_AUTHOR_EMAIL_ADDRESS = 7995422;
		public const int PR_ORIGINAL_AUTHOR_ENTRYID = 4980994;
		public const int PR_ORIGINAL_AUTHOR_NAME = 5046302;
		public const int PR_ORIGINAL_AUTHOR_SEARCH_KEY = 5636354;
		public const int PR_ORIGINAL_DELIVERY_TIME = 5570624;
		public const int PR_ORIGINAL_DISPLAY_BCC = 7471134;
		public const int PR_ORIGINAL_DISPLAY_CC = 7536670;
		public const int PR_ORIGINAL_DISPLAY_NAME = 974323742;
		public const int PR_ORIGINAL_DISPLAY_TO = 7602206;
		public const int PR_ORIGINAL_EITS = 2162946;
		public const int PR_ORIGINAL_ENTRYID = 974258434;
		public const int PR_ORIGINAL_SEARCH_KEY = 974389506;
		public const int PR_ORIGINAL_SENDER_ADDRTYPE = 6684702;
		public const int PR_ORIGINAL_SENDER_EMAIL_ADDRESS = 6750238;
		public const int PR_ORIGINAL_SENDER_ENTRYID = 5964034;
		public const int PR_ORIGINAL_SENDER_NAME = 5898270;
		public const int PR_ORIGINAL_SENDER_SEARCH_KEY = 6029570;
		public const int PR_ORIGINAL_SENSITIVITY = 3014659;
		public const int PR_ORIGINAL_SENT_REPRESENTING_ADDRTYPE = 6815774;
		public const int PR_ORIGINAL_SENT_REPRESENTING_EMAIL_ADDRESS = 6881310;
		public const int PR_ORIGINAL_SENT_REPRESENTING_ENTRYID = 6160642;
		public const int PR_ORIGINAL_SENT_REPRESENTING_NAME = 6094878;
		public const int PR_ORIGINAL_SENT_REPRESENTING_SEARCH_KEY = 6226178;
		public const int PR_ORIGINAL_SUBJECT = 4784158;
		public const int PR_ORIGINAL_SUBMIT_TIME = 5111872;
		public const int PR_ORIGINALLY_INTENDED_RECIP_ADDRTYPE = 8060958;
		public const int PR_ORIGINALLY_INTENDED_RECIP_EMAIL_ADDRESS = 8126494;
		public const int PR_ORIGINALLY_INTENDED_RECIP_ENTRYID = 269615362;
		public const int PR_ORIGINALLY_INTENDED_RECIPIENT_NAME = 2097410;
		public const int PR_ORIGINATING_MTA_CERTIFICATE = 237306114;
		public const int PR_ORIGINATOR_AND_DL_EXPANSION_HISTORY = 268566786;
		public const int PR_ORIGINATOR_CERTIFICATE = 2228482;
		public const int PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED = 2293771;
		public const int PR_ORIGINATOR_NON_DELIVERY_REPORT_REQUESTED = 201850891;
		public const int PR_ORIGINATOR_REQUESTED_ALTERNATE_RECIPIENT = 201916674;
		public const int PR_ORIGINATOR_RETURN_ADDRESS = 2359554;
		public const int PR_OTHER_ADDRESS_CITY = 979304478;
		public const int PR_OTHER_ADDRESS_COUNTRY = 979370014;
		public const int PR_OTHER_ADDRESS_POST_OFFICE_BOX = 979632158;
		public const int PR_OTHER_ADDRESS_POSTAL_CODE = 979435550;
		public const int PR_OTHER_ADDRESS_STATE_OR_PROVINCE = 979501086;
		public const int PR_OTHER_ADDRESS_STREET = 979566622;
		public const int PR_OTHER_TELEPHONE_NUMBER = 975110174;
		public const int PR_OWN_STORE_ENTRYID = 1040580866;
		public const int PR_OWNER_APPT_ID = 6422531;
		public const int PR_PAGER_TELEPHONE_NUMBER = 975241246;
		public const int PR_PARENT_DISPLAY = 235208734;
		public const int PR_PARENT_ENTRYID = 235471106;
		public const int PR_PARENT_KEY = 2425090;
		public const int PR_PERSONAL_HOME_PAGE = 978321438;
		public const int PR_PHYSICAL_DELIVERY_BUREAU_FAX_DELIVERY = 201981963;
		public const int PR_PHYSICAL_DELIVERY_MODE = 202047491;
		public const int PR_PHYSICAL_DELIVERY_REPORT_REQUEST = 202113027;
		public const int PR_PHYSICAL_FORWARDING_ADDRESS = 202178818;
		public const int PR_PHYSICAL_FORWARDING_ADDRESS_REQUESTED = 202244107;
		public const int PR_PHYSICAL_FORWARDING_PROHIBITED = 202309643;
		public const int PR_PHYSICAL_RENDITION_ATTRIBUTES = 202375426;
		public const int PR_POST_FOLDER_ENTRIES = 272302338;
		public const int PR_POST_FOLDER_NAMES = 272367646;
		public const int PR_POST_OFFICE_BOX = 975896606;
		public const int PR_POST_REPLY_DENIED = 272564482;
		public const int PR_POST_REPLY_FOLDER_ENTRIES = 272433410;
		public const int PR_POST_REPLY_FOLDER_NAMES = 272498718;
		public const int PR_POSTAL_ADDRESS = 974454814;
		public const int PR_POSTAL_CODE = 975831070;
		public const int PR_PREFERRED_BY_NAME = 977731614;
		public const int PR_PREPROCESS = 237109259;
		public const int PR_PRIMARY_CAPABILITY = 956563714;
		public const int PR_PRIMARY_FAX_NUMBER = 975372318;
		public const int PR_PRIMARY_TELEPHONE_NUMBER = 974782494;
		public const int PR_PRIORITY = 2490371;
		public const int PR_PROFESSION = 977666078;
		public const int PR_PROFILE_NAME = 1024589854;
		public const int PR_PROOF_OF_DELIVERY = 202440962;
		public const int PR_PROOF_OF_DELIVERY_REQUESTED = 202506251;
		public const int PR_PROOF_OF_SUBMISSION = 237371650;
		public const int PR_PROOF_OF_SUBMISSION_REQUESTED = 2621451;
		public const int PR_PROVIDER_DISPLAY = 805699614;
		public const int PR_PROVIDER_DLL_NAME = 805961758;
		public const int PR_PROVIDER_ORDINAL = 806158339;
		public const int PR_PROVIDER_SUBMIT_TIME = 4718656;
		public const int PR_PROVIDER_UID = 806093058;
		public const int PR_RADIO_TELEPHONE_NUMBER = 974979102;
		public const int PR_RCVD_REPRESENTING_ADDRTYPE = 7798814;
		public const int PR_RCVD_REPRESENTING_EMAIL_ADDRESS = 7864350;
		public const int PR_RCVD_REPRESENTING_ENTRYID = 4391170;
		public const int PR_RCVD_REPRESENTING_NAME = 4456478;
		public const int PR_RCVD_REPRESENTING_SEARCH_KEY = 5374210;
		public const int PR_READ_RECEIPT_ENTRYID = 4587778;
		public const int PR_READ_RECEIPT_REQUESTED = 2686987;
		public const int PR_READ_RECEIPT_SEARCH_KEY = 5439746;
		public const int PR_RECEIPT_TIME = 2752576;
		public const int PR_RECEIVE_FOLDER_SETTINGS = 873791501;
		public const int PR_RECEIVED_BY_ADDRTYPE = 7667742;
		public const int PR_RECEIVED_BY_EMAIL_ADDRESS = 7733278;
		public const int PR_RECEIVED_BY_ENTRYID = 4129026;
		public const int PR_RECEIVED_BY_NAME = 4194334;
		public const int PR_RECEIVED_BY_SEARCH_KEY = 5308674;
		public const int PR_RECIPIENT_CERTIFICATE = 202572034;
		public const int PR_RECIPIENT_NUMBER_FOR_ADVICE = 202637342;
		public const int PR_RECIPIENT_REASSIGNMENT_PROHIBITED = 2818059;
		public const int PR_RECIPIENT_STATUS = 236257283;
		public const int PR_RECIPIENT_TYPE = 202702851;
		public const int PR_RECORD_KEY = 267976962;
		public const int PR_REDIRECTION_HISTORY = 2883842;
		/// <summary>
		/// This has the same value, 977731614, as PR_PREFERRED_BY_NAME. Either name selects the
		/// same tag.
		/// </summary>
		public const int PR_REFERRED_BY_NAME = 977731614;
		public const int PR_REGISTERED_MAIL_TYPE = 202768387;
		public const int PR_RELATED_IPMS = 2949378;
		public const int PR_REMOTE_PROGRESS = 1040908291;
		public const int PR_REMOTE_PROGRESS_TEXT = 1040973854;
		public const int PR_REMOTE_VALIDATE_OK = 1041039371;
		public const int PR_RENDERING_POSITION = 923467779;
		public const int PR_REPLY_RECIPIENT_ENTRIES = 5177602;
		public const int PR_REPLY_RECIPIENT_NAMES = 5242910;
		public const int PR_REPLY_REQUESTED = 202833931;
		public const int PR_REPLY_TIME = 3145792;
		public const int PR_REPORT_ENTRYID = 4522242;
		public const int PR_REPORT_NAME = 3801118;
		public const int PR_REPORT_SEARCH_KEY = 5505282;
		public const int PR_REPORT_TAG = 3211522;
		public const int PR_REPORT_TEXT = 268501022;
		public const int PR_REPORT_TIME = 3276864;
		public const int PR_REPORTING_DL_NAME = 268632322;
		public const int PR_REPORTING_MTA_CERTIFICATE = 268697858;
		public const int PR_REQUESTED_DELIVERY_METHOD = 202899459;
		public const int PR_RESOURCE_FLAGS = 805896195;
		public const int PR_RESOURCE_METHODS = 1040318467;
		public const int PR_RESOURCE_PATH = 1040646174;
		public const int PR_RESOURCE_TYPE = 1040384003;
		public const int PR_RESPONSE_REQUESTED = 6488075;
		public const int PR_RESPONSIBILITY = 235864075;
		public const int PR_RETURNED_IPM = 3342347;
		public const int PR_ROW_TYPE = 267714563;
		public const int PR_ROWID = 805306371;
		public const int PR_RTF_COMPRESSED = 269025538;
		public const int PR_RTF_IN_SYNC = 236912651;
		public const int PR_RTF_SYNC_BODY_COUNT = 268894211;
		public const int PR_RTF_SYNC_BODY_CRC = 268828675;
		public const int PR_RTF_SYNC_BODY_TAG = 268959774;
		public const int PR_RTF_SYNC_PREFIX_COUNT = 269484035;
		public const int PR_RTF_SYNC_TRAILING_COUNT = 269549571;
		public const int PR_SEARCH = 906428429;
		public const int PR_SEARCH_KEY = 806027522;
		public const int PR_SECURITY = 3407875;
		public const int PR_SELECTABLE = 906559499;
		public const int PR_SEND_INTERNET_ENCODING = 980484099;
		public const int PR_SEND_RICH_INFO = 977272843;
		public const int PR_SENDER_ADDRTYPE = 203292702;
		public const int PR_SENDER_EMAIL_ADDRESS = 203358238;
		public const int PR_SENDER_ENTRYID = 202965250;
		public const int PR_SENDER_NAME = 203030558;
		public const int PR_SENDER_SEARCH_KEY = 203227394;
		public const int PR_SENSITIVITY = 3538947;
		public const int PR_SENT_REPRESENTING_ADDRTYPE = 6553630;
		public const int PR_SENT_REPRESENTING_EMAIL_ADDRESS = 6619166;
		public const int PR_SENT_REPRESENTING_ENTRYID = 4260098;
		public const int PR_SENT_REPRESENTING_NAME = 4325406;
		public const int PR_SENT_REPRESENTING_SEARCH_KEY = 3866882;
		public const int PR_SENTMAIL_ENTRYID = 235536642;
		public const int PR_SERVICE_DELETE_FILES = 1024462878;
		public const int PR_SERVICE_DLL_NAME = 1024065566;
		public const int PR_SERVICE_ENTRY_NAME = 1024131102;
		public const int PR_SERVICE_EXTRA_UIDS = 1024262402;
		public const int PR_SERVICE_NAME = 1024000030;
		public const int PR_SERVICE_SUPPORT_FILES = 1024397342;
		public const int PR_SERVICE_UID = 1024196866;
		public const int PR_SERVICES = 1024327938;
		public const int PR_SPOOLER_STATUS = 235929603;
		public const int PR_SPOUSE_NAME = 977797150;
		public const int PR_START_DATE = 6291520;
		public const int PR_STATE_OR_PROVINCE = 975699998;
		public const int PR_STATUS = 906690563;
		public const int PR_STATUS_CODE = 1040449539;
		public const int PR_STATUS_STRING = 1040711710;
		/// <summary>
		/// PR_STORE_ENTRYID is 0x0FFB0102: ID 0x0FFB, binary. It sits four IDs below PR_ENTRYID,
		/// and both are in the second slot and first slot of Columns.
		/// </summary>
		public const int PR_STORE_ENTRYID = 268108034;
		public const int PR_STORE_PROVIDERS = 1023410434;
		public const int PR_STORE_RECORD_KEY = 268042498;
		public const int PR_STORE_STATE = 873332739;
		public const int PR_STORE_SUPPORT_MASK = 873267203;
		public const int PR_STREET_ADDRESS = 975765534;
		public const int PR_SUBFOLDERS = 906625035;
		/// <summary>
		/// PR_SUBJECT is 0x0037001E: ID 0x37, 8-bit string. PR_SUBJECT_PREFIX and
		/// PR_NORMALIZED_SUBJECT use other IDs, so they are separate properties, not other types of
		/// this one.
		/// </summary>
		public const int PR_SUBJECT = 3604510;
		public const int PR_SUBJECT_IPM = 3670274;
		public const int PR_SUBJECT_PREFIX = 3997726;
		public const int PR_SUBMIT_FLAGS = 236191747;
		public const int PR_SUPERSEDES = 272236574;
		public const int PR_SUPPLEMENTARY_INFO = 203096094;
		public const int PR_SURNAME = 974192670;
		public const int PR_TELEX_NUMBER = 975962142;
		public const int PR_TEMPLATEID = 956432642;
		public const int PR_TITLE = 974585886;
		public const int PR_TNEF_CORRELATION_KEY = 8323330;
		public const int PR_TRANSMITABLE_DISPLAY_NAME = 975175710;
		public const int PR_TRANSPORT_KEY = 236322819;
		public const int PR_TRANSPORT_MESSAGE_HEADERS = 8192030;
		public const int PR_TRANSPORT_PROVIDERS = 1023541506;
		public const int PR_TRANSPORT_STATUS = 235995139;
		public const int PR_TTYTDD_PHONE_NUMBER = 977993758;
		public const int PR_TYPE_OF_MTS_USER = 203161603;
		public const int PR_USER_CERTIFICATE = 975307010;
		public const int PR_USER_X509_CERTIFICATE = 980422914;
		public const int PR_VALID_FOLDER_MASK = 903806979;
		public const int PR_VIEWS_ENTRYID = 904200450;
		public const int PR_WEDDING_ANNIVERSARY = 977338432;
		public const int PR_X400_CONTENT_TYPE = 3932418;
		public const int PR_X400_DEFERRED_DELIVERY_CANCEL = 1040777227;
		public const int PR_XPOS = 1057292291;
		/// <summary>
		/// PR_XPOS and PR_YPOS are 0x3F050003 and 0x3F060003. Adjacent IDs with the same type
		/// differ by exactly 65536, as these two do.
		/// </summary>
		public const int PR_YPOS = 1057357827;

		/// <summary>
		/// Holds four tags in a fixed order: index 0 is the binary entry ID, index 1 is the binary
		/// store entry ID, index 2 is the 8-bit subject string and index 3 is the 8-bit body
		/// string. Consts may be used in an instance field initializer, so each new MAPIProperties
		/// gets its own four-element array. The field is private and not readonly, so code inside
		/// this class could replace it or change its entries.
		/// </summary>
		private int[] Columns = {PR_ENTRYID, PR_STORE_ENTRYID, PR_SUBJECT, PR_BODY};

	}
	
}
