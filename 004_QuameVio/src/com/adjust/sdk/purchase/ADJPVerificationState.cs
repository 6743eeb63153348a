/*
 * Four verification outcomes, numbered 0 to 3: passed, failed, unknown and not verified.
 */
namespace com.adjust.sdk.purchase {
    public enum ADJPVerificationState {
		ADJPVerificationStatePassed,
		ADJPVerificationStateFailed,
		ADJPVerificationStateUnknown,
		ADJPVerificationStateNotVerified
	}
}
