/*
 * Stand-in for the native user32 library, for the plug-ins running under Mono on Linux.
 * Holds only the calls the plug-ins make (InsertMenu, RegisterWindowMessageA) and the ones the
 * stand-in host uses to make a menu and read it back (CreatePopupMenu, GetMenuItemCount,
 * GetMenuItemID, GetMenuStringA, DestroyMenu). A menu here is a list of (id, text) items kept in
 * this library; the host shows it as a real menu of its own.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_MENUS 64
#define MAX_ITEMS 256
#define MAX_TEXT 256
#define MAX_MESSAGES 256

typedef struct {
    int used;
    int count;
    unsigned int ids[MAX_ITEMS];
    char texts[MAX_ITEMS][MAX_TEXT];
} menu_t;

static menu_t menus[MAX_MENUS];

/* Menu handles are 1..MAX_MENUS; 0 is no menu. */
static menu_t *menu_of(void *hmenu)
{
    uintptr_t h = (uintptr_t)hmenu;
    if (h < 1 || h > MAX_MENUS || !menus[h - 1].used)
        return NULL;
    return &menus[h - 1];
}

void *CreatePopupMenu(void)
{
    for (int i = 0; i < MAX_MENUS; i++) {
        if (!menus[i].used) {
            memset(&menus[i], 0, sizeof(menu_t));
            menus[i].used = 1;
            return (void *)(uintptr_t)(i + 1);
        }
    }
    return NULL;
}

int DestroyMenu(void *hmenu)
{
    menu_t *m = menu_of(hmenu);
    if (!m)
        return 0;
    m->used = 0;
    return 1;
}

/* Inserts an item before the item at position (the plug-ins insert by position, MF_BYPOSITION);
 * a position past the end appends. Returns non-zero on success. */
int InsertMenu(void *hmenu, unsigned int position, unsigned int flags, uintptr_t id, const char *text)
{
    menu_t *m = menu_of(hmenu);
    if (!m || m->count >= MAX_ITEMS)
        return 0;
    int at = position > (unsigned int)m->count ? m->count : (int)position;
    for (int i = m->count; i > at; i--) {
        m->ids[i] = m->ids[i - 1];
        memcpy(m->texts[i], m->texts[i - 1], MAX_TEXT);
    }
    m->ids[at] = (unsigned int)id;
    strncpy(m->texts[at], text ? text : "", MAX_TEXT - 1);
    m->texts[at][MAX_TEXT - 1] = 0;
    m->count++;
    return 1;
}

int GetMenuItemCount(void *hmenu)
{
    menu_t *m = menu_of(hmenu);
    return m ? m->count : -1;
}

unsigned int GetMenuItemID(void *hmenu, int position)
{
    menu_t *m = menu_of(hmenu);
    if (!m || position < 0 || position >= m->count)
        return 0xFFFFFFFFu;
    return m->ids[position];
}

/* Copies the text of the item at the position (the host reads by position, MF_BYPOSITION) into
 * buffer; returns the number of characters copied, 0 when there is no such item. */
int GetMenuStringA(void *hmenu, unsigned int item, char *buffer, int max, unsigned int flags)
{
    menu_t *m = menu_of(hmenu);
    if (!m || item >= (unsigned int)m->count)
        return 0;
    int len = (int)strlen(m->texts[item]);
    if (len > max - 1)
        len = max - 1;
    memcpy(buffer, m->texts[item], len);
    buffer[len] = 0;
    return len;
}

/* Registered window messages: the same name (case-insensitive) always gives the same id, from
 * 0xC000 up. */
static char *message_names[MAX_MESSAGES];
static int message_count;

unsigned int RegisterWindowMessageA(const char *name)
{
    if (!name || !*name)
        return 0;
    for (int i = 0; i < message_count; i++)
        if (strcasecmp(message_names[i], name) == 0)
            return 0xC000u + (unsigned int)i;
    if (message_count >= MAX_MESSAGES)
        return 0;
    message_names[message_count] = strdup(name);
    return 0xC000u + (unsigned int)message_count++;
}
