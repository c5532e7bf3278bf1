<page>
<pos name='name'>20,20,160,20</pos>
<pos name='dob'>20,60,70,20</pos>
<pos name='sex'>110,60,70,20</pos>
</page>
