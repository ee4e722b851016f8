/*
 * Shows a user-agreement panel on first launch on mobile, non-VR builds. Accepting hides it and
 * remembers the choice in PlayerPrefs. Refusing quits the application.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using com.ootii.Messages;
using FrameWork;

namespace Main_UI
{
    public class AgreementController : HFGenerateBaseMsg
    {
        GameObject agreementPanel;
        Button btnAgree;
        Button btnRefuse;
        public override void Init()
        {
            base.Init();
            // The three targets come from ExtralDatas in a fixed order: index 0 is the panel, 1
            // the agree button and 2 the refuse button.
            agreementPanel = BaseMono.ExtralDatas[0].Target.gameObject;
            btnAgree = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
            btnRefuse = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
        }

        public override void Start()
        {
            base.Start();
            // The panel stays hidden only when the "agreement" key holds exactly "true". A missing
            // key or any other value shows it again. Platforms other than mobile non-VR never show
            // it.
            if (mStaticThings.I.ismobile && !mStaticThings.I.isVRApp)
            {
                if (PlayerPrefs.HasKey("agreement"))
                {
                    if (PlayerPrefs.GetString("agreement") == "true")
                    {
                        agreementPanel.SetActive(false);
                    }
                    else
                    {
                        agreementPanel.SetActive(true);
                    }
                }
                else
                {
                    agreementPanel.SetActive(true);
                }

            }
            else
            {
                agreementPanel.SetActive(false);
            }
            // Agreeing stores "true" under "agreement", so the panel stays hidden on later
            // launches.
            btnAgree.onClick.AddListener(() =>
            {
                agreementPanel.SetActive(false);
                PlayerPrefs.SetString("agreement", "true");
            });
            btnRefuse.onClick.AddListener(() =>
            {
                Application.Quit();
            });
        }
    }
}
