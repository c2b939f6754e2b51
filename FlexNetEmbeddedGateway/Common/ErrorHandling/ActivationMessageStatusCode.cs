using System;
using System.Linq;

namespace FlexNetEmbeddedGateway.Common.ErrorHandling
{
    /// <summary>
    /// Numeric statuses with readable texts. Several names share one number as aliases, so a lookup
    /// by value can land on either name, and the ErrorDescription shown can come from either name's
    /// attribute. Changing a number changes which member and text an incoming integer resolves to.
    /// Values run from 0 to 80. Any other integer still casts to this type but matches no member,
    /// so it has no description.
    /// </summary>
    public enum ActivationMessageStatusCode
    {
        /// <summary>
        /// Zero is the default of the type, so an unassigned field or a failed parse reads as this
        /// member.
        /// </summary>
        [ErrorDescription("Unknown message status")]
        FLX_MS_CODE_UNKNOWN = 0, /*!< Unknown message status */
        /// <summary>
        /// This entry and the next share 1. The RIGHTS_ID names alias the ACTIVATION_ID names the
        /// same way through the list.
        /// </summary>
        [ErrorDescription("Invalid activation ID, Please provide valid activation ID or contact Mimera support team.")]
        FLX_MS_CODE_ACTIVATION_ID_INVALID = 1, /*!< The activation ID is unknown to the license server */
        [ErrorDescription("Invalid activation ID, Please provide valid activation ID or contact Mimera support team.")]
        FLX_MS_CODE_RIGHTS_ID_INVALID = 1, /*!< The activation ID is unknown to the license server      Alias name: FLX_MS_CODE_RIGHTS_ID_INVALID */
        [ErrorDescription("Specified activation ID has no available copies")]
        FLX_MS_CODE_ACTIVATION_ID_UNAVAILABLE = 2, /*!< All copies of the activation ID are allocated */
        [ErrorDescription("Specified activation ID has no available copies")]
        FLX_MS_CODE_RIGHTS_ID_UNAVAILABLE = 2, /*!< All copies of the activation ID are allocated Alias name: FLX_MS_CODE_RIGHTS_ID_UNAVAILABLE */
        /// <summary>
        /// This entry and the next share 3. The DEVICE names alias the HOST names.
        /// </summary>
        [ErrorDescription("The host ID is unknown")]
        FLX_MS_CODE_HOST_ID_INVALID = 3, /*!< The host identifier is unknown to the license server */
        [ErrorDescription("The host ID is invalid")]
        FLX_MS_CODE_DEVICE_ID_INVALID = 3, /*!< The host identifier is unknown to the license server Alias name: FLX_MS_CODE_DEVICE_ID_INVALID */
        [ErrorDescription("The host ID is marked as obsolete")]
        FLX_MS_CODE_HOST_OBSOLETE = 4, /*!< The host identifier is marked as obsolete on the license server */
        [ErrorDescription("The host ID is marked as obsolete")]
        FLX_MS_CODE_DEVICE_OBSOLETE = 4, /*!< The host identifier is marked as obsolete on the license server      Alias name: FLX_MS_CODE_DEVICE_OBSOLETE*/
        [ErrorDescription("Activation id is expired, contact Mimera support team for renewal.")]
        FLX_MS_CODE_ACTIVATION_ID_DENIED = 5, /*!< The activation ID is denied */
        [ErrorDescription("Activation id is expired, contact Mimera support team for renewal.")]
        FLX_MS_CODE_RIGHTS_ID_DENIED = 5, /*!< The activation ID is denied    Alias name: FLX_MS_CODE_RIGHTS_ID_DENIED */
        /// <summary>
        /// This code is distinct from 5 but carries the same text, so users cannot tell the two
        /// apart by message.
        /// </summary>
        [ErrorDescription("Activation id is expired, contact Mimera support team for renewal.")]
        FLX_MS_CODE_ACTIVATION_ID_EXPIRED = 6, /*!< The expiration date on the FlxActivationId has passed */
        [ErrorDescription("Activation id is expired, contact Mimera support team for renewal.")]
        FLX_MS_CODE_RIGHTS_ID_EXPIRED = 6, /*!< The expiration date on the FlxActivationId has passed Alias name: FLX_MS_CODE_RIGHTS_ID_EXPIRED */
        [ErrorDescription("Insufficient feature count available")]
        FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT = 7, /*!< There are insufficient copies of the feature currently available */
        /// <summary>
        /// The comment limits this to older buffer license systems; the member stays so the number
        /// still resolves.
        /// </summary>
        [ErrorDescription("Clock windback detected")]
        FLX_MS_CODE_FEATURE_WINDBACK_DETECTED = 8, /*!< Windback was detected; used in pre-2018.09 buffer license systems only. */
        [ErrorDescription("Server host ID does not match")]
        FLX_MS_CODE_FEATURE_SERVER_HOST_ID_MISMATCH = 9, /*!< The host ID of the license server in the license does not match */
        [ErrorDescription("Feature start date is in the future")]
        FLX_MS_CODE_FEATURE_NOT_STARTED = 10, /*!< The start date on the feature is in the future */
        [ErrorDescription("Feature has expired")]
        FLX_MS_CODE_FEATURE_EXPIRED = 11, /*!< The expiration date on the feature has passed */
        [ErrorDescription("Matching feature version was not found")]
        FLX_MS_CODE_FEATURE_VERSION_NOT_FOUND = 12, /*!< A matching version of the feature was not found */
        [ErrorDescription("Invalid activation ID copies")]
        FLX_MS_CODE_ACTIVATION_ID_COUNT_INVALID = 13, /*!< The FlxActivationId contains an invalid number of copies */
        [ErrorDescription("Invalid activation ID copies")]
        FLX_MS_CODE_RIGHTS_ID_COUNT_INVALID = 13, /*!< The FlxActivationId contains an invalid number of copies Alias name: FLX_MS_CODE_RIGHTS_ID_COUNT_INVALID*/
        [ErrorDescription("No available license to activate.")]
        FLX_MS_CODE_ACTIVATION_ID_COUNT_EXCEEDED = 14, /*!< Requested number of copies of the FlxActivationId would exceed the entitled count */
        [ErrorDescription("No available license to activate.")]
        FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED = 14, /*!< Requested number of copies of the FlxActivationId would exceed the entitled count Alias name: FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED*/
        [ErrorDescription("Feature is not available")]
        FLX_MS_CODE_FEATURE_NOT_AVAILABLE = 15, /*!< The feature is not available, commonly because the correct vendor daemon was not running. */
        /// <summary>
        /// From here the doc comments begin with a spaced marker, unlike the entries above.
        /// </summary>
        [ErrorDescription("Node-locked features cannot be served")]
        FLX_MS_CODE_SERVED_FEATURE_NODE_LOCKED = 16, /*  !< A node-locked feature cannot be granted to a client-server license option client. */
        [ErrorDescription("Duplicate feature")]
        FLX_MS_CODE_SERVED_FEATURE_DUPLICATE = 17, /*  !< Duplicate client-server license option request received from an endpoint. */
        [ErrorDescription("Backup server's maintenance interval has expired")]
        FLX_MS_CODE_SERVER_MAINTENANCE_INTERVAL_PASSED = 18, /*  !< Backup server license maintenance window has expired.*/
        [ErrorDescription("Activation ID/Host owner mismatch")]
        FLX_MS_CODE_ACTIVATION_ID_MISMATCH = 19, /*  !< The Host Owner cannot be changed by adding an activation ID. */
        [ErrorDescription("Activation ID/Host owner mismatch")]
        FLX_MS_CODE_RIGHTS_ID_MISMATCH = 19, /*  !< The Host ID Owner cannot be changed by adding an activation ID.      Alias name: FLX_MS_CODE_RIGHTS_ID_MISMATCH */
        [ErrorDescription("Host create failed")]
        FLX_MS_CODE_HOST_CREATE_FAILED = 20, /*  !< Failed to create new Host ID. Host ID Format may have been incorrect. */
        [ErrorDescription("Host create failed")]
        FLX_MS_CODE_DEVICE_CREATE_FAILED = 20, /*  !< Failed to create new Device ID. Device ID Format may have been incorrect.     Alias name: FLX_MS_CODE_DEVICE_CREATE_FAILED */
        [ErrorDescription("Invalid custom attribute")]
        FLX_MS_CODE_CUSTOM_ATTRIBUTE_INVALID = 21, /*  !< Custom Attribute given does not exist and is not allowed to be created based on Levels and Locked state . */
        [ErrorDescription("Custom attribute required")]
        FLX_MS_CODE_CUSTOM_ATTRIBUTE_REQUIRED = 22, /*  !< Custom Attribute required (based on LTSM configuration) . */
        [ErrorDescription("Activation ID not permitted")]
        FLX_MS_CODE_ACTIVATION_ID_NOT_PERMITTED = 23, /*  !< Classic Activation IDs are not permitted. */
        [ErrorDescription("Activation ID not permitted")]
        FLX_MS_CODE_RIGHTS_ID_NOT_PERMITTED = 23, /*  !< Classic Activation IDs are not permitted.     Alias name: FLX_MS_CODE_RIGHTS_ID_NOT_PERMITTED */
        /// <summary>
        /// Entries marked as no longer used keep their numbers and names. Removing one would leave
        /// that integer with no member and no text.
        /// </summary>
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_CLIENT_IS_SERVER = 24, /*  !< Client Identity specified in synchronization message is marked as server host type. */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_HOST_TYPE_MISMATCH = 25, /*  !< Host types specified in individual and parent records in the sync message mismatch. */
        /// <summary>
        /// This entry shares 25 with the one above, and the pair below shares 26. The DEVICE names
        /// alias the HOST names.
        /// </summary>
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_DEVICE_TYPE_MISMATCH = 25, /*  !< Device types specified in individual and parent records in the sync message mismatch.     Alias name: FLX_MS_CODE_SYNC_DEVICE_TYPE_MISMATCH */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_HOST_ID_TYPE_MISMATCH = 26, /*  !< Host Id Types specified in individual and parent records in the synchronization messages mismatch. */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_DEVICE_ID_TYPE_MISMATCH = 26, /*  !< Device Id Types specified in individual and parent records in the synchronization messages mismatch.     Alias name: FLX_MS_CODE_SYNC_DEVICE_ID_TYPE_MISMATCH*/
        [ErrorDescription("Mismatched or out of order time stamp in sync message")]
        FLX_MS_CODE_SYNC_TIME_MISMATCH = 27, /*  !< Time stamp in the synchronization message does not match or is out of order */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_FEATURE_ID_INVALID = 28, /*  !< Feature ID specification in the synchronization message is invalid */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_HOST_TYPE_INVALID = 29, /*  !< Host Type specification in the synchronization message is invalid */
        /// <summary>
        /// This entry and the next share 30 and carry the same retired text.
        /// </summary>
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_HOST_UPDATE_FAILED = 30, /*  !< Failed to update Host. */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_DEVICE_UPDATE_FAILED = 30, /*  !< Failed to update Device.     Alias name: FLX_MS_CODE_DEVICE_UPDATE_FAILED */
        [ErrorDescription("Server sync message from non-server host")]
        FLX_MS_CODE_SYNC_NOT_SERVER = 31, /*  !< The host making the sync request is not the activated server host. */
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_SYNC_FEATURE_MISMATCH = 32, /*  !< Negative value is sent for the used quantity. */
        [ErrorDescription("Server sync message from backup server host")]
        FLX_MS_CODE_SYNC_BACKUP_SERVER = 33, /*  !< The host is a backup server and lock no longer needed. */
        [ErrorDescription("Unexpected time units in sync message")]
        FLX_MS_CODE_SYNC_TIME_UNITS_MISMATCH = 34, /*  !< Time stamp in the message does not match back-office's time stamp. */
        [ErrorDescription("Virtual clients are not supported")]
        FLX_MS_CODE_VIRTUAL_CLIENTS_NOT_SUPPORTED = 35, /*  !< Virtual client have no persistent memory to store Trusted Storage. */
        /// <summary>
        /// Three names share 36: the two below and this one. Any of them can come back from a
        /// lookup by value. All three carry the same text.
        /// </summary>
        [ErrorDescription("The activation ID specified cannot have its copies reduced")]
        FLX_MS_CODE_ACTIVATION_ID_NO_DECREASE = 36, /*  !< Expected when the FlxActivationId copies cannot be decreased because of previous activations purchase. */
        [ErrorDescription("The activation ID specified cannot have its copies reduced")]
        FLX_MS_CODE_RIGHTS_ID_NO_DECREASE = 36, /*  !< Expected when the FlxActivationId copies cannot be decreased because of previous activations purchase.     Alias name: FLX_MS_CODE_RIGHTS_ID_NO_DECREASE */
        [ErrorDescription("The activation ID specified cannot have its copies reduced")]
        FLX_MS_CODE_RIGHTS_ID_DECREASE_METERED = 36, /*  !< FlxActivationId cannot be updated as the specified FlxActivationId has metered lease usages present.     Alias name: FLX_MS_CODE_RIGHTS_ID_DECREASE_METERED */
        [ErrorDescription("Server cannot process this type of message")]
        FLX_MS_CODE_MESSAGE_TYPE_NOT_SUPPORTED = 37, /*  !< Server cannot process capability response message. */
        [ErrorDescription("Required fields are missing from the capability request")]
        FLX_MS_CODE_REQUEST_DATA_MISSING = 38, /*  !< Required fields are missing from the capability request */
        [ErrorDescription("Message cannot be processed due to mismatched identity")]
        FLX_MS_CODE_PUBLISHER_IDENTITY_MISMATCH = 39, /*  !< Server cannot process the message due to mismatched published identity information. */
        [ErrorDescription("Server cannot process capability request from this type of client")]
        FLX_MS_CODE_CLIENT_APPLICATION_TYPE_NOT_SUPPORTED = 40, /*  !< Server does not support capability requests from this type of client application. */
        [ErrorDescription("Server does not support clients that require capability responses")]
        FLX_MS_CODE_LICENSE_RESPONSE_NOT_SUPPORTED = 41, /*  !< Server does not support issuing a capability response for this type of client. */
        [ErrorDescription("The required correlation ID for this application type is missing from the capability request")]
        FLX_MS_CODE_CORRELATION_ID_MISSING = 42, /*  !< Correlation ID is missing from the capability request. */
        [ErrorDescription("Desired features in capability request contain both positive and negative counts")]
        FLX_MS_CODE_FEATURE_DATA_INVALID = 43, /*  !< Both positive and negative counts have been provided for a desired feature in the request. */
        [ErrorDescription("Server records do not match return data in the capability request")]
        FLX_MS_CODE_RETURN_DATA_INVALID = 44, /*  !< The return data in the request does not match relevant feature data on the server. */
        [ErrorDescription("Feature is not available for return")]
        FLX_MS_CODE_RETURN_FEATURE_NOT_AVAILABLE = 45, /*  !< The feature in the return data is not available.*/
        [ErrorDescription("The requested version of the feature is not available for return")]
        FLX_MS_CODE_RETURN_FEATURE_VERSION_NOT_FOUND = 46, /*  !< The requested relevant feature version is not available for return*/
        [ErrorDescription("Feature cannot be returned because it has expired")]
        FLX_MS_CODE_RETURN_FEATURE_EXPIRED = 47, /*  !< Feature in the return data has expired. */
        [ErrorDescription("Feature cannot be returned because its start date is in the future")]
        FLX_MS_CODE_RETURN_FEATURE_NOT_STARTED = 48, /*  !< The start date on the feature being returned is in the future. */
        [ErrorDescription("The allowed undo interval has passed or the correlation ID is incorrect")]
        FLX_MS_CODE_UNDO_INTERVAL_EXPIRED = 49, /*!< The client has consumed too much of the undo interval or the undo correlation ID is incorrect. */
        [ErrorDescription("Server cannot grant the return of the feature due to an insufficient count")]
        FLX_MS_CODE_RETURN_FEATURE_COUNT_INSUFFICIENT = 50, /*  !< The server cannot grant the return of the feature due to an insufficient return count. */
        /// <summary>
        /// This entry and the next share 51 with no alias note. Both give the same generic text.
        /// </summary>
        [ErrorDescription("Unable to process request")]
        FLX_MS_CODE_BAD_REQUEST = 51, /*  !< The client sent a bad request. */
        [ErrorDescription("Unable to process request")]
        FLX_MS_CODE_BAD_REQUEST_PARAMETER = 51, /*  !< The client sent a bad request parameter. */
        [ErrorDescription("Feature cannot be returned because it is not marked as reusable")]
        FLX_MS_CODE_RETURN_FEATURE_NOT_REUSABLE = 52, /*  !< Feature in the return data is not reusable. */
        [ErrorDescription("Server does not support features with an overdraft count")]
        FLX_MS_CODE_FEATURE_OVERDRAFT_NOT_SUPPORTED = 53, /*  !< Server does not support features with a positive overdraft count. */
        [ErrorDescription("Server does not support features with a metered license model")]
        FLX_MS_CODE_FEATURE_METERED_NOT_SUPPORTED = 54, /*  !< Server does not support features with a metered license model. */
        /// <summary>
        /// The text speaks of the license server while the doc comment speaks of the cloud; both
        /// describe the same code.
        /// </summary>
        [ErrorDescription("Requesting host is not registered on the license server")]
        FLX_MS_CODE_NOT_REGISTERED_ON_SERVER = 55, /*  !< Client is not regsiter on the cloud */
        [ErrorDescription("Served buffer features cannot be returned early.")]
        FLX_MS_CODE_EARLY_RETURN_NOT_ALLOWED = 56, /*  !< Buffer client mode cannot early return tokens. */
        [ErrorDescription("Client cannot switch from use of served buffer to trusted storage and vice versa.")]
        FLX_MS_CODE_MODE_SWITCHING_NOT_ALLOWED = 57, /*  !< Client cannot switch from use of served buffer to trusted storage and vice versa. */
        [ErrorDescription("Capability response rejected as it would cause overage and overage control is enabled.")]
        FLX_MS_CODE_CAP_RESPONSE_REJECTED_FOR_OVERAGE = 58, /*  !< Capability response rejected as it would cause overage and overage control is enabled. */
        [ErrorDescription("The host ID is marked as returned")]
        FLX_MS_CODE_HOST_RETURNED = 59, /*  !< The host identifier is marked as returned on the license server */
        [ErrorDescription("Total activation ID copies requested exceeds entitled copies")]
        FLX_MS_CODE_ACTIVATION_ID_OVER_COMMITTED = 60, /*  !< Request caused total activation Id copies activated on software/hardware to exceed the entitlement. */
        [ErrorDescription("Total activation ID copies requested exceeds entitled copies")]
        FLX_MS_CODE_RIGHTS_ID_OVER_COMMITTED = 60, /*  !< Request caused total activation Id copies activated on software/hardware to exceed the entitlement.      Alias name: FLX_MS_CODE_RIGHTS_ID_OVER_COMMITTED */
        [ErrorDescription("The activation ID specified cannot have its copies increased")]
        FLX_MS_CODE_ACTIVATION_ID_NO_INCREASE = 61, /*  !< Expected when the FlxActivationId copies cannot be increased because of insufficient licenser server copies remaining on its cloud account. */
        [ErrorDescription("The activation ID specified cannot have its copies increased")]
        FLX_MS_CODE_RIGHTS_ID_NO_INCREASE = 61, /*  !< Expected when the FlxActivationId copies cannot be increased because of insufficient licenser server copies remaining on its cloud account.     Alias name: FLX_MS_CODE_RIGHTS_ID_NO_INCREASE */
        [ErrorDescription("License Expiration Date not found for the specified activation ID")]
        FLX_MS_CODE_MISSING_FEATURE_EXPIRATION = 62, /*  !< Server requires feature expiration date, which is missing. */
        [ErrorDescription("Server is currently running in environment tolerance interval")]
        FLX_MS_CODE_SERVER_ENVIRONMENT_TOLERANCE_INTERVAL = 63, /*  !< License server is currently running in environment tolerance interval. */
        [ErrorDescription("Server's environment tolerance interval has expired")]
        FLX_MS_CODE_SERVER_ENVIRONMENT_TOLERANCE_INTERVAL_EXPIRED = 64, /*  !< License server environment tolerance interval has expired. */
        [ErrorDescription("Features with a metered license model are not supported in buffer licenses")]
        FLX_MS_CODE_FEATURE_METERED_TS_ONLY = 65, /*  !< Client cannot switch to the use of trusted storage as borrowed metered licenses exist. */
        /// <summary>
        /// Marked unused in its own text. It keeps 66 so the sequence has no gap.
        /// </summary>
        [ErrorDescription("Server is currently busy processing reservations. (currently unused)")]
        FLX_MS_CODE_SERVER_BUSY_PROCESSING_RESERVATIONS = 66, /*  !< Server is currently busy processing reservations. (currently unused) */
        [ErrorDescription("Feature is not available due to a server checkout filter rejection")]
        FLX_MS_CODE_FEATURE_REJECTED_BY_CHECKOUT_FILTER = 67, /*  !< Feature is not available due to a server checkout filter rejection */
        /// <summary>
        /// There is no doc comment here; only the attribute text describes 68.
        /// </summary>
        [ErrorDescription("Capability request rejected due to trust break")]
        FLX_MS_CODE_REQUEST_REJECTED_TRUST_BREAK = 68,
        [ErrorDescription("The back-office rejected the sync message because it contains invalid feature ids")]
        FLX_MS_CODE_INVALID_FEATURE_ID = 69, /*  !< The back-office rejected the sync message because it contains invalid feature ids */
        [ErrorDescription("Binding break detected.")]
        FLX_MS_CODE_SERVER_BINDING_BREAK_DETECTED = 70, /*  !< Server binding count is not the same as what it was when last capability request is served. Server binding needs to be fixed and capability request need to be submitted again. */
        [ErrorDescription("Server's grace period has expired.")]
        FLX_MS_CODE_SERVER_BINDING_GRACE_PERIOD_EXPIRED = 71, /*  !< Server binding grace period has expired and server can not serve capability requests until server binding count is set to appropiate value. */
        /// <summary>
        /// There is no doc comment here either. The number is kept with a retired text.
        /// </summary>
        [ErrorDescription("(No longer used)")]
        FLX_MS_CODE_CLONE_SUSPECT = 72,
        [ErrorDescription("Not licensed.")]
        FLX_MS_CODE_NOT_LICENSED = 73, /*  !< License is not set and the client was not a time-limited FLEXNON150 for example. */
        [ErrorDescription("The expiration date override on add-on was ignored")]
        FLX_MS_CODE_ADDON_EXPIRATION_IGNORED = 74, /*  !< FlxActivationId is an add-on option with an expiration date earlier than its host-based parent lease. Parent expiration dates, if they exist, override non-parent expiration dates. Some backup device servers will need either their add-on activation ID expiration dates aligned with the device parent activation ID, or their parent activation ID expiration dates removed. */
        [ErrorDescription("The Requestor ID is invalid")]
        FLX_MS_CODE_REQUESTOR_ID_INVALID = 75, /*  !< Requestor ID specification in synchronization message is invalid. */
        [ErrorDescription("The activation ID copies requested were only partially fulfilled")]
        FLX_MS_CODE_ACTIVATION_ID_PARTIAL_FULFILL = 76, /*  !< Partial copies of the activation ID have been allocated. */
        [ErrorDescription("The decremented feature count is greater than the client's current count")]
        FLX_MS_CODE_DECREMENTED_COUNT_GREATER_THAN_CURRENT = 77, /*  !< Return count is greater than the client's current count. */
        [ErrorDescription("The client has no available count for the feature")]
        FLX_MS_CODE_FEATURE_TO_DECREMENT_NOT_FOUND = 78, /*  !< Client has no available count for this feature. */
        [ErrorDescription("The number of buffer license copies can increase, not decrease")]
        FLX_MS_CODE_INCREASE_ONLY_BUFFER_LICENSE = 79, /*  !< For buffer licensing, FlxActivationId must not be updated * to decrease entitlement because other activation(s) have been fulfilled from this FlxActivationId. */
        /// <summary>
        /// This is the highest value. Adding a code means taking 81 and giving it a description
        /// like the others.
        /// </summary>
        [ErrorDescription("Features are not available due to a rule rejection")]
        FLX_MS_CODE_REQUEST_REJECTED_BY_RULE = 80, /*  Feature availability is modified by checkout rules configured in a checkout control document. */
    }
}
