/*
 * Drives a login-or-share button from the login state of FbService. Start picks the first label
 * from whether the player is already logged in. OnEnable hides the button for ineligible players
 * and otherwise subscribes to the four login events. Those events then move the label between the
 * connect, connecting and share states. A first successful login can grant a one-time coin reward.
 */
using QuameVio.Lannodex;
using QuameVio.Frameworks.AudioSystem;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FacebookShareButton : MonoBehaviour
{
	private SmurfsSaveService SaveService { get { return SmurfsSaveService.Instance; } }

    [SerializeField] private Text m_buttonText;
    [SerializeField] private Image m_giftIcon;

    private int loginReward;

	private void Start()
	{
		if(FbService.instance.IsLoggedIn)
		{
			SetUpButtonForAlreadyLoggedIn();
		}
		else
		{
			SetUpButtonForFreshLogin();
		}
	}

	protected void OnEnable()
	{
        //  Don't need to do anything if we are already logged in / not eligible to connect.
        if (!((CoppaCompliance.AgeSet && !CoppaCompliance.IsMinor) && !FbService.instance.IsLoggedIn) && gameObject.activeSelf == true)
		{
			gameObject.SetActive(false);
			return;
		}

        // OnEnable runs before Start, so the reward is already loaded when Start calls
        // SetUpButtonForFreshLogin and tests it.
        loginReward = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
        FbService.instance.LoginStartedEvent += HandleLoginStarted;
        FbService.instance.LoginSuccessEvent += HandleLoginSuccess;
        FbService.instance.LoginCancelledEvent += HandleLoginCancelled;
        FbService.instance.LoginFailedEvent += HandleLoginFailed;
	}

	protected void OnDisable()
	{
        FbService.instance.LoginStartedEvent -= HandleLoginStarted;
        FbService.instance.LoginSuccessEvent -= HandleLoginSuccess;
        FbService.instance.LoginCancelledEvent -= HandleLoginCancelled;
        FbService.instance.LoginFailedEvent -= HandleLoginFailed;
	}

	private void SetUpButtonForFreshLogin()
	{
		m_buttonText.text = Localization.GetText("Connect");
		m_buttonText.transform.localPosition = new Vector3(7.0f, 4.9f, 0);

		// The gift icon pulses only when no id is stored and the reward is positive; otherwise the
		// text moves from x 7 to x 88 to fill the icon's space.
		if(string.IsNullOrEmpty(SaveService.playerData.facebookId) && loginReward > 0)
		{
			m_giftIcon.enabled = true;
			iTween.ScaleBy(m_giftIcon.gameObject,iTween.Hash("amount", new Vector3(1.2f,1.2f,1.2f), "time", 1, "easetype", iTween.EaseType.easeInBack, "looptype", iTween.LoopType.pingPong, "onupdatetarget", this.gameObject));
		}
		else
		{
			m_giftIcon.enabled = false;
			m_buttonText.transform.localPosition = new Vector3(88.0f, 4.9f, 0);
		}
	}

	private void SetUpButtonForAlreadyLoggedIn()
	{
		m_buttonText.text = Localization.GetText("Share");
		m_buttonText.transform.localPosition = new Vector3(88.0f, 4.9f, 0);
		m_giftIcon.enabled = false;
	}

	private void SetUpButtonForConnectingInProgress()
	{
		m_buttonText.text = Localization.GetText("FacebookConnecting");
	}

	private void HandleLoginStarted()
	{
		SetUpButtonForConnectingInProgress();
	}

	private void HandleLoginCancelled()
	{
		SetUpButtonForFreshLogin();
	}

	private void HandleLoginFailed(string obj)
	{
		SetUpButtonForFreshLogin();
	}

	private void HandleLoginSuccess()
	{
		SetUpButtonForAlreadyLoggedIn();

		// The flag is set and saved before coins are granted, so a later success event finds it
		// true and grants nothing more.
		if(!(SceneManager.GetActiveScene().name.Equals("SmurfsTitle")) && loginReward > 0 && !SaveService.playerData.earnedFacebookIncent)
		{
			SaveService.playerData.earnedFacebookIncent = true;
			SaveService.Save(true);
			Sony.Deeplinks.Process("grantCoins-" + loginReward);
        }
    }
}
