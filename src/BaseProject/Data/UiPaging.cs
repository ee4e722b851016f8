// The admin avatar panel's parts: the page buttons (PageGrid with UIPage children) and an avatar's button (UiAvatarButtonClick).
using System;
using UnityEngine;
using UnityEngine.UI;

// The row of page buttons: its UIPage children show a window of pages starting at the head page.
public class PageGrid : MonoBehaviour
{
    public int maxPageIndex;
    public Action<int> action;
    int headPage = 0;
    int nowPage = 0;

    public void UpadateUIPageFromHead()
    {
        headPage = 0;
        nowPage = 0;
        ShowPages();
    }

    // A page button was clicked: keep the window around it when there are more pages than buttons.
    public void SetNowPage(int page)
    {
        nowPage = page;
        headPage = Mathf.Clamp(page - transform.childCount / 2, 0, Mathf.Max(0, maxPageIndex - transform.childCount));
        ShowPages();
    }

    void ShowPages()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            UIPage uipage = transform.GetChild(i).GetComponent<UIPage>();
            uipage.page = headPage + i;
            uipage.GetComponentInChildren<Text>(true).text = (uipage.page + 1).ToString();
            uipage.GetComponent<Button>().interactable = uipage.page != nowPage;
        }
    }
}

// One page button of a PageGrid: a click goes to its page.
public class UIPage : MonoBehaviour
{
    public Action<int> action;
    public int page;

    public void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        action(page);
        transform.parent.GetComponent<PageGrid>().SetNowPage(page);
    }
}

// An avatar's button in the admin panel: a click selects or unselects it (child 1 is the select mark).
public class UiAvatarButtonClick : MonoBehaviour
{
    public WsAvatarFrame avatar;
    public Text avatarname;
    public GameObject MicOn;
    public GameObject MicOff;

    public void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void Start()
    {
        name = avatar.id;
        avatarname.text = avatar.name;
    }

    public void SetMicImage(bool on)
    {
        MicOn.SetActive(on);
        MicOff.SetActive(!on);
    }

    void OnClick()
    {
        GameObject selectmark = transform.GetChild(1).gameObject;
        bool selected = !selectmark.activeSelf;
        selectmark.SetActive(selected);
        GameManager.Instance.avatarManager.SelectwsAvatarFrames.RemoveAll(a => a.id == avatar.id);
        if (selected)
        {
            GameManager.Instance.avatarManager.SelectwsAvatarFrames.Add(avatar);
        }
    }
}
