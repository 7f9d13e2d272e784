using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class TopPopMessGenerator : Singleton<TopPopMessGenerator>
{
    // платформа для спавна шуршащих сообщений

    // префабы сообщений
    [SerializeField]
    TopPopMess[] messBases;

    // словарь для более быстрого поиска соответствующего сообщения=префаба по его типу
    Dictionary<TopPopMess.Type, TopPopMess> messByTypes = new Dictionary<TopPopMess.Type, TopPopMess>();

    // стэк выведенных сообщений
    List<TopPopMess> messStack = new List<TopPopMess>();

    // параметры спавна новых сообщений
    float messMinDelay = 2.5f;

    // время вывода последнего сообщения

    float lastMessTime = 0;

    // кеш

    Dictionary<TopPopMess.Type, Dictionary<TopPopMess, TopPopMess>> topMessCache = new Dictionary<TopPopMess.Type, Dictionary<TopPopMess, TopPopMess>>();

    internal void Remove(TopPopMess topPopMess)
    {
        if (topPopMess == null) return;

        // удалить из стека
        messStack.Remove(topPopMess);

        topPopMess.transform.SetParent(transform);
        topPopMess.gameObject.SetActive(false);

        // Returned messages go back to the cache even if they were freshly instantiated, so a
        // type's cache can grow past its initial six. Only types filled in AfterInitInstance have
        // an entry here.
        topMessCache[topPopMess.type][topPopMess] = topPopMess;
    }
    // получить существующее сообщение с заданными данными
    public TopPopMess GetExist(TopPopMess.Type type, int value)
    {
        TopPopMess hiddenMess = null;
        // Returns an active message with the same type and value. Inactive entries are removed
        // only after the loop, because removing inside foreach would break enumeration, so at most
        // one is cleared per call.
        foreach (TopPopMess m in messStack)
        {
            if (!m.gameObject.activeSelf)
            {
                hiddenMess = m;
                continue;
            }
            if (m.type == type && m.value == value)
                return m;
        }

        if (hiddenMess)
        {
            Remove(hiddenMess);
        }

        return null;
    }

    public override void AfterInitInstance()
    {
        // A later prefab with the same type overwrites an earlier one.
        foreach (TopPopMess messBase in messBases)
        {
            // заполнить словарь для поиска соотв-х префабов
            messByTypes[messBase.type] = messBase;
        }

        fillCache(TopPopMess.Type.CHALLANGE);
    }

    private void fillCache(TopPopMess.Type t)
    {
        // залить кэш тяжелыми абстрактными сущностями

        topMessCache[t] = new Dictionary<TopPopMess, TopPopMess>();
        // Six inactive instances per type are created up front and parented under the generator.
        for (int i = 0; i < 6; i++)
        {
            var m = Instantiate(messByTypes[t]);
            m.transform.SetParent(this.transform);
            m.gameObject.SetActive(false);
            topMessCache[t][m] = m;
        }
    }

    private void Awake()
    {
        InitInstance();
    }

    // создать новое сообщение с заданным типом
    // с данными
    // и показать его в течение заданного кол-ва секунд
    // и альтернативной иконкой
    public void ShowMess(TopPopMess.Type type, string text, string text2, int value, Sprite icon, float showTime = 2)
    {
        // начальная задержка
        float startMessDelay = 0;

        // deltTime is negative while the previous message is still waiting, because lastMessTime
        // stores its future show time. Example: last shown at 12.5, now 11 gives deltTime -1.5, so
        // the delay is 1.5 + 2.5 = 4 and the new message appears at 15. Any gap from 0 to under
        // 2.5 gives the full 2.5 delay.
        float deltTime = Time.realtimeSinceStartup - lastMessTime;
        if (deltTime < messMinDelay)
        {
            startMessDelay = (deltTime < 0 ? -deltTime : 0) + messMinDelay;
        }

        // When a matching active message already exists, nothing is shown or refreshed.
        TopPopMess mess = GetExist(type, value);

        if (mess == null)
        {
            // если в кэше есть сообщения, брать оттуда
            if (topMessCache[type].Count > 0)
            {
                // Takes whichever entry enumerates first. It is removed after the break, outside
                // the enumeration.
                foreach (KeyValuePair<TopPopMess, TopPopMess> m in topMessCache[type])
                {
                    mess = m.Value;
                    break;
                }
                mess.gameObject.SetActive(true);
                topMessCache[type].Remove(mess);
            }
            else
            {
                // иначе создаем новое
                mess = Instantiate(messByTypes[type]);
            }
            mess.showTime = showTime;
            // назначить параметры
            if (mess.SetData(icon, text, text2, value))
            {
                // задержить его вывод

                mess.SetDelay(startMessDelay);
                // Records when this message will actually appear, not the current time.
                lastMessTime = Time.realtimeSinceStartup + startMessDelay;

                // добавить в массив
                messStack.Add(mess);
            }

        }
    }
    /// <summary>
    /// Reuses the given message directly: type is ignored, there is no spacing delay, and the
    /// message is not added to messStack.
    /// </summary>
    public void ShowMessWithPopMess(TopPopMess mess, TopPopMess.Type type, string text, string text2, int value, Sprite icon, float showTime = 2)
    {
        mess.showTime = showTime;
        mess.SetData(icon, text, text2, value);
    }
}
